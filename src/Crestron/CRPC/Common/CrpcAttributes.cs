/*
 * The attributes that mark what CRPC exposes: a class that may be registered (CrpcObject, with its
 * Guid and version), the methods, properties and events a client may reach (CrpcMember, with an
 * optional exposed name), and the interface and category names a directory listing shows.
 */
using System;

namespace Crestron.CRPC.Common
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class CrpcObjectAttribute : Attribute
	{
		public CrpcObjectAttribute(string guid)
		{
			Id = new Guid(guid);
			Version = "1.0";
		}

		public Guid Id { get; private set; }

		public string Version { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
	public class CrpcMemberAttribute : Attribute
	{
		public CrpcMemberAttribute()
		{
		}

		public CrpcMemberAttribute(string name)
		{
			Name = name;
		}

		/// <summary>
		/// The exposed name; when empty, the member's own name is used.
		/// </summary>
		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Interface)]
	public class CrpcInterfaceAttribute : Attribute
	{
		public CrpcInterfaceAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class CrpcCategoryAttribute : Attribute
	{
		public CrpcCategoryAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
