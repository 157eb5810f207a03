/*
 * Value-equal key combining a module id with a RestrictionId, with equality and hashing over both
 * fields so it works as a dictionary or set key.
 */
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Core
{
	[DataContract(Namespace = "")]
	public sealed class RestrictionKey : System.IEquatable<RestrictionKey>
	{
		[DataMember] private readonly int moduleId;
		[DataMember] private readonly RestrictionId second;

		public RestrictionKey(int moduleId, RestrictionId second)
		{
			this.moduleId = moduleId;
			this.second = second;
		}

		public override int GetHashCode()
		{
			// Multiplication binds before XOR: module 100 with ExpireDate gives 100 * 397 ^ 1 =
			// 39701.
			return moduleId.GetHashCode() * 397 ^ second.GetHashCode();
		}

		public bool Equals(RestrictionKey other)
		{
			if (other == null)
			{
				return false;
			}

			return moduleId == other.moduleId && second == other.second;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is RestrictionKey))
			{
				return false;
			}

			return Equals((RestrictionKey) obj);
		}

		public override string ToString()
		{
			return string.Format("[{0}, {1}]", moduleId, second);
		}
	}
}
