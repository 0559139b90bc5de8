/*
 * Declares a COM interface, imported by its GUID as IUnknown-based, for reading, writing and
 * copying row bindings and for querying row ranges and counts.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using App.Data;

namespace AddinDialogs
{
	[Guid("44C09D56-8D3B-419D-A462-7B956B105B47")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	internal interface IComNotifier
	{
		/// <summary>
		/// Member order sets the vtable slots, so keep it unchanged.
		/// </summary>
		void GetBinding(int iItem, out RowTypes.Binding binding);

		void SetBinding(int iItem, RowTypes.Binding binding);

		void QueryRange(int iItem, int count, out int pil);

		void FindRange(int iItem, int count, out int pil);

		void GetCount(int iItem, out int pil);

		void CopyBinding(RowTypes.Position source, RowTypes.Position target);
	}

}
