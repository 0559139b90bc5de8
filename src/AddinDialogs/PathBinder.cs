/*
 * Compiles a dotted member path into a getter for items of type T0, and connects typed delegates
 * to a ColumnBinding. Each Set method stores its delegate and gives the binding an untyped
 * callback that casts the object argument to T0 and calls that delegate. Given null, it clears the
 * binding's callback instead. BindPath emits IL that walks the path one member at a time and
 * installs the result through SetKeyGetter, so it replaces any key getter set earlier.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using App.Data;
using App.Settings2;

namespace AddinDialogs
{
	// Represents a member path in a object model,
	// e.g. "Name.FirstLetter".
	// It compiles to dynamic code to offer high performance
	// member traversal.
	
	internal class PathBinder<T0> where T0: class
	{
		ColumnBinding binding;
		KeyGetter keyGetter;
		ValueSetter valueSetter;
		NameGetter nameGetter;
		ValueGetter valueGetter;
		
		public PathBinder (ColumnBinding binding)
		{
			this.binding = binding;
		}
		
		public KeyGetter GetKeyGetter ()
		{
			return this.keyGetter;
		}

		public void SetKeyGetter (KeyGetter value)
		{
			this.keyGetter = value;
			// Null removes the binding's callback rather than installing one that would call a
			// missing delegate.
			if (value == null) {
				binding.KeyGetter = null;
			}
			else {
				binding.KeyGetter = new KeyGetterCallback (this.GetKey);
			}
		}
		
		public ValueSetter GetValueSetter ()
		{
			return this.valueSetter;
		}
		
		public void SetValueSetter (ValueSetter value)
		{
			this.valueSetter = value;
			if (value == null) {
				binding.ValueSetter = null;
			} else {
				binding.ValueSetter = new ValueSetterCallback (this.SetValue);
			}
		}
		
		public NameGetter GetNameGetter ()
		{
			return this.nameGetter;
		}
		
		public void SetNameGetter (NameGetter value)
		{
			this.nameGetter = value;
			if (value == null) {
				binding.NameGetter = null;
			} else {
				binding.NameGetter = new NameGetterCallback (this.GetName);
			}
		}
		
		public ValueGetter GetValueGetter ()
		{
			return this.valueGetter;
		}
		
		public void SetValueGetter (ValueGetter value)
		{
			this.valueGetter = value;
			if (value == null) {
				binding.ValueGetter = null;
			} else {
				binding.ValueGetter = new ValueGetterCallback (this.GetValue);
			}
		}
		
		public void BindPath ()
		{
			// A null or empty path leaves the current key getter as it is.
			if (!string.IsNullOrEmpty (binding.MemberPath))
				this.SetKeyGetter (this.CompileGetter (typeof (T0), binding.MemberPath));
		}
		
		KeyGetter CompileGetter (Type t, string memberPath)
		{
			// The method takes one argument of type t and returns object. It is owned by t with
			// visibility checks skipped, so the IL can call non-public getters.
			DynamicMethod met = new DynamicMethod (string.Empty, typeof (object), new Type [] { t }, t, true);
			EmitPath (t, memberPath, met.GetILGenerator ());
			
			return (KeyGetter) met.CreateDelegate (typeof (KeyGetter));
		}
		
		void EmitPath (Type t, string memberPath, ILGenerator gen)
		{
			gen.Emit (OpCodes.Ldarg_0);

			// For "Name.Length" the parts are Name, then Length. Each part is looked up on the
			// type that the previous step produced, starting from T0.
			string [] parts = memberPath.Split ('.');
			for (int n=0; n<parts.Length; n++)
			{
				// A null type means the member was not found and a fallback value is already on
				// the stack, so the walk stops here.
				t = EmitMember (gen, t, parts[n], n == parts.Length-1);
				if (t == null)
					break;
			}
			
			if (t != null && t.IsValueType && !typeof (T0).IsValueType)
				// box return type
				gen.Emit (OpCodes.Box, t);

			gen.Emit (OpCodes.Ret);
		}

		Type EmitMember (ILGenerator gen, Type t, string memberName, bool isLast)
		{
			List<MemberInfo> members = new List<MemberInfo> (t.GetMember (memberName));
			MemberInfo mem = members.Find (ai => IsReadableMember (ai));
			// An unknown member does not make the bind fail. The current value is popped, and the
			// getter then returns either null or a message string naming the member and the type.
			if (mem == null) {
				gen.Emit (OpCodes.Pop);
				if (BindingErrors.AreSuppressed ()) {
					gen.Emit (OpCodes.Ldnull);
				} else {
					gen.Emit (OpCodes.Ldstr, string.Format ("'{0}' is not a parameter-less method, property or field of type '{1}'", memberName, t.FullName));
				}
				return null;
			}

			Type res = null;
			switch (mem.MemberType) {
				case MemberTypes.Method:
					MethodInfo met = (MethodInfo) mem;
					// Callvirt throws NullReferenceException when the value it is called on, such
					// as a null intermediate in the path, is null.
					if (met.IsVirtual)
						gen.Emit (OpCodes.Callvirt, met);
					else
						gen.Emit (OpCodes.Call, met);
					res = met.ReturnType;
					break;
				case MemberTypes.Property:
					PropertyInfo prop = (PropertyInfo) mem;
					// The getter may be non-public, as the method skips visibility checks, and an
					// overridden one is reached through a virtual call; a value type's is called
					// directly on its address.
					MethodInfo getter = prop.GetGetMethod (true);
					gen.Emit (getter.IsVirtual && !t.IsValueType ? OpCodes.Callvirt : OpCodes.Call, getter);
					res = prop.PropertyType;
					break;
				case MemberTypes.Field:
					FieldInfo field = (FieldInfo) mem;
					gen.Emit (OpCodes.Ldfld, field);
					res = field.FieldType;
					break;
			}

			// The value of the last member stays on the stack unchanged, so EmitPath can box it
			// for the return.
			if (res.IsValueType && !isLast) {
				// If it is a value type, we have to load the address of the value type
				// to be able to invoke properties.
				LocalBuilder var = gen.DeclareLocal (res);
				gen.Emit (OpCodes.Stloc, var);
				gen.Emit (OpCodes.Ldloca, var);
			}
			return res;
		}
		
		object GetKey (object ob)
		{
			// A null item yields null without calling the compiled getter.
			if (ob != null)
				return keyGetter ((T0)ob);
			else
				return null;
		}

		void SetValue (object ob, object value)
		{
			this.valueSetter ((T0)ob, value);
		}
		
		object GetName (object ob)
		{
			return this.nameGetter ((T0)ob);
		}
		
		object GetValue (object ob)
		{
			return this.valueGetter ((T0)ob);
		}
		
		/// <summary>
		/// Accepts any field, a property with a getter, or a method with no parameters. Among
		/// overloads, EmitMember takes the first one that matches.
		/// </summary>
		static bool IsReadableMember (MemberInfo mi)
		{
			return (mi.MemberType == MemberTypes.Field ||
				(mi.MemberType == MemberTypes.Property && ((PropertyInfo)mi).CanRead) ||
				(mi.MemberType == MemberTypes.Method && ((MethodInfo)mi).GetParameters().Length == 0));
		}

		public delegate object KeyGetter (T0 item);
		public delegate object ValueGetter (T0 item);
		public delegate void ValueSetter (T0 item, object value);
		public delegate object NameGetter (T0 item);
	}
}
