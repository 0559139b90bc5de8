using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace App.Core
{
	[Serializable]
	internal class UpdatePackage
	{
		private UpdateEntity entity = null;

		private bool isEnabled = false;

		private byte[] data = null;

		public UpdatePackage()
		{
		}

		public UpdateEntity GetEntity()
		{
			UpdateEntity result = entity;
			return result;
		}

		public void SetEntity(UpdateEntity value)
		{
			entity = value;
		}

		public bool GetIsEnabled()
		{
			bool result = isEnabled;
			return result;
		}

		public void SetIsEnabled(bool value)
		{
			isEnabled = value;
		}

		public byte[] GetData()
		{
			byte[] result = data;
			return result;
		}

		public void SetData(byte[] value)
		{
			data = value;
		}

		public override string ToString()
		{
			string text = this.GetEntity() != null ? this.GetEntity().ToString() : base.ToString();
			return text;
		}
	}
}
