using System.Collections.Generic;
using System.Runtime.Serialization;
using Brarovo.Framework.Common;
using Brarovo.Licensing.Core.Properties;

namespace Brarovo.Licensing.Core
{
	/// <summary>
	/// коллекция ограничений для отдельного модуля licensing.
	/// </summary>
	[CollectionDataContract(Name = "ModuleRestrictions", Namespace = "", ItemName = "i", KeyName = "k", ValueName = "v", IsReference = false)]
	public sealed class ModuleRestrictions : Dictionary<RestrictionId, Restriction>
	{
	}

	/// <summary>
	/// коллекция всех ограничений, сгруппированных по модулям licensing.
	/// </summary>
	[CollectionDataContract(Name = "RestrictionsByModules", Namespace = "", ItemName = "i", KeyName = "k", ValueName = "v", IsReference = false)]
	public sealed class RestrictionsByModules : Dictionary<int, ModuleRestrictions>
	{
	}
}
