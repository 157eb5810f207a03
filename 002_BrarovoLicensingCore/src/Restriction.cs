/*
 * Defines the serializable restriction record and the dated connection-limit list that can be its
 * threshold. Restriction pairs a RestrictionId with an untyped Threshold; the KnownType attribute
 * lets the DataContract serializer restore a ConnectionsAndExpirations there. License casts
 * Threshold to ConnectionsAndExpirations to collect allowed tags for the current date and to
 * format each dated entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Core
{
	/// <summary>
	/// Представляет ограничение для лицензии.
	/// </summary>
	[DataContract(Namespace = "")]
	[KnownType(typeof(Brarovo.Licensing.Core.Restrictions.ConnectionsAndExpirations))]
	public sealed class Restriction
	{
		/// <summary>
		/// Neither field has a setter or constructor parameter in this class, so values arrive only
		/// through DataContract deserialization.
		/// </summary>
		[DataMember]
		private RestrictionId id;

		[DataMember]
		private object threshold;

		/// <summary>
		/// Идентификатор ограничения.
		/// </summary>
		public RestrictionId Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// Граница ограничения (например, дата, лимит кол-ва лицензируемой сущности)
		/// </summary>
		/// <example>
		/// Для RestrictionId.MaxConnections - Threshold будет содержать число (максимально допустимое число соединений)
		/// Для Brarovo.Licensing.Core.RestrictionId.ExpireDate - DateTime
		/// Для Brarovo.Licensing.Core.RestrictionId.ConnectionsAndExpirations - Brarovo.Licensing.Core.Restrictions.ConnectionsAndExpirations
		/// </example>
		public object Threshold
		{
			get
			{
				return threshold;
			}
		}
	}
}

namespace Brarovo.Licensing.Core.Restrictions
{
	/// <summary>
	/// The fixed contract name keeps the serialized element name stable regardless of the CLR
	/// namespace.
	/// </summary>
	[DataContract(Name = "ConnectionsAndExpirations", Namespace = "")]
	public sealed class ConnectionsAndExpirations
	{
		[DataMember]
		private readonly ConnectionsAndExpirationsList list = new ConnectionsAndExpirationsList();

		public ConnectionsAndExpirations()
		{
		}

		public ConnectionsAndExpirations(IEnumerable<ConnectionsAndExpirationsRestriction> list)
		{
			this.list.AddRange(list);
		}

		public ConnectionsAndExpirationsList List
		{
			get
			{
				return list;
			}
		}
	}

	/// <summary>
	/// Short names "list" and "i" define the XML element names for the list and each entry, so
	/// renaming them breaks reading stored licenses.
	/// </summary>
	[CollectionDataContract(Namespace = "", Name = "list", ItemName = "i", IsReference = false)]
	public sealed class ConnectionsAndExpirationsList : List<ConnectionsAndExpirationsRestriction>
	{
	}

	[DataContract(Namespace = "")]
	public sealed class ConnectionsAndExpirationsRestriction
	{
		[DataMember]
		private DateTime? from;

		[DataMember]
		private DateTime? to;

		[DataMember]
		private int connectionsCount;

		/// <summary>
		/// Only the outer keys are read, as tag names, through GetTagsCollection.
		/// </summary>
		[DataMember]
		private readonly Dictionary<string, Dictionary<string, string>> tags;

		public DateTime? From
		{
			get
			{
				return from;
			}
		}

		public DateTime? To
		{
			get
			{
				return to;
			}
		}

		public int ConnectionsCount
		{
			get
			{
				return connectionsCount;
			}
		}

		/// <summary>
		/// Both bounds are inclusive by day and a missing bound is open: with From of 5 March 14:00
		/// and To of 10 March, the entry is valid from 5 March 00:00 until just before 11 March
		/// 00:00.
		/// </summary>
		public bool IsValidForDate(DateTime checkOnDateTime)
		{
			if (from.HasValue && from.Value.Date.CompareTo(checkOnDateTime) > 0)
			{
				return false;
			}

			if (to.HasValue)
			{
				var d = to.Value.Date;
				d = d.AddDays(1);
				return d.CompareTo(checkOnDateTime) > 0;
			}
			return true;
		}

		public ReadOnlyCollection<string> GetTagsCollection()
		{
			// Null tags return null, which License treats as no tag limit at all, while an empty
			// dictionary returns an empty collection that allows no tags.
			return tags == null ? null : tags.Keys.ToList().AsReadOnly();
		}

		public override string ToString()
		{
			// This returns object's default type name; License.ObjectToString formats entries
			// itself from From, To and ConnectionsCount.
			return base.ToString();
		}
	}
}
