/*
 * Wraps one extension name; Equals and ToString use only ExtensionName.
 */
using System;

namespace DCAndroidPort.Models
{
	class CustomExtensionModel : IEquatable<CustomExtensionModel>
	{
		public string ExtensionName { get; set; }

		/// <summary>
		/// other must not be null, because its ExtensionName is read without a check.
		/// </summary>
		public bool Equals(CustomExtensionModel other)
		{
			return ExtensionName == other.ExtensionName;
		}
		public override string ToString()
		{
			return ExtensionName;
		}
	}
}
