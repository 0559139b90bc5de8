/*
 * Pairs registering items under a type with listing the items registered for a type.
 */
using System;
using System.Collections.Generic;
using App.Settings2;
using B;

namespace AddinDialogs
{
	internal interface IObjectRegistry
	{
		void Register(aqo item, Type type, bool inherit);

		IList<BN> GetRegisteredItems(Type type, bool inherit);
	}

}
