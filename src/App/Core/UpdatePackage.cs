/*
 * Serializable container that pairs an UpdateEntity with its byte content and a flag saying
 * whether that content is zipped. ToString shows the entity's display name, or the default type
 * name when no entity is set.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace App.Core
{
	[Serializable]
	internal class UpdatePackage
	{
		private UpdateEntity entity = null;

		private bool isZipped = false;

		private byte[] data = null;

		public UpdatePackage()
		{
		}

		public UpdateEntity GetEntity()
		{
			return entity;
		}

		public void SetEntity(UpdateEntity value)
		{
			entity = value;
		}

		public bool GetIsZipped()
		{
			return isZipped;
		}

		public void SetIsZipped(bool value)
		{
			isZipped = value;
		}

		public byte[] GetData()
		{
			return data;
		}

		public void SetData(byte[] value)
		{
			data = value;
		}

		public override string ToString()
		{
			return this.GetEntity() != null ? this.GetEntity().ToString() : base.ToString();
		}
	}
}
