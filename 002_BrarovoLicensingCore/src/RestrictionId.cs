using System.Runtime.Serialization;
using Brarovo.Licensing.Core.Properties;

namespace Brarovo.Licensing.Core
{
	/// <summary>
	/// Определяет типы ограничений, которые могут быть наложены на модуль.
	/// </summary>
	[DataContract]
	public enum RestrictionId
	{
		/// <summary>
		/// Максимально допустимое число подключений для данного модуля.
		/// </summary>
		[EnumMember(Value = "0")]
		MaxConnections = 0,
		
		/// <summary>
		/// Максимально допустимая дата запуска.
		/// </summary>
		[EnumMember(Value = "1")]
		ExpireDate = 1,

		/// <summary>
		/// Группа ограничений вместе: количество подключений + дата окончания действия.
		/// </summary>
		[EnumMember(Value = "2")]
		ConnectionsAndExpirations = 2,

		/// <summary>
		/// Число подключений, занятых сейчас. Ключ состояния ограничений, а не ограничение лицензии.
		/// </summary>
		[EnumMember(Value = "3")]
		CurrentConnections = 3,

		/// <summary>
		/// Клиент является full-версией или вендинг-версией?
		/// true  - full
		/// false - вендинг
		/// </summary>
		[EnumMember(Value = "1000")]
		Edition = 1000,

		/// <summary>
		/// Демо-запуск
		/// Демо = 1, Полная = 0
		/// </summary>
		[EnumMember(Value = "1100")]
		Demo = 1100,

		/// <summary>
		/// Максимальный оборот по чекам за смену при развернутой версии
		/// 0 – нет ограничений
		/// </summary>
		[EnumMember(Value = "1101")]
		MaxRevenueForDemo = 1101,

		/// <summary>
		/// Длительность проверки оборота по чекам при развернутой версии
		/// dd.hh.mm.ss
		/// Сохранено ради обратной совместимости для старых лицензий
		/// </summary>
		[EnumMember(Value = "1102")]
		CheckRevenuePeriodForDemo = 1102,
	}

	public static class RestrictionIdExtensions
	{
		/// <summary>
		/// Unlisted enum values, including raw values read from a file, get the generic unknown
		/// name.
		/// </summary>
		public static string GetName(this RestrictionId restrictionId)
		{
			switch (restrictionId)
			{
				case RestrictionId.ConnectionsAndExpirations:
					return Resources.RestrictionConnectionsAndExpirations;

				case RestrictionId.MaxConnections:
					return Resources.RestrictionMaxConnections;

				case RestrictionId.ExpireDate:
					return Resources.RestrictionExpireDate;

				case RestrictionId.Edition:
					return Resources.RestrictionEdition;

				case RestrictionId.MaxRevenueForDemo:
					return Resources.RestrictionMaxRevenueForDemo;

				case RestrictionId.CheckRevenuePeriodForDemo:
					return Resources.RestrictionCheckRevenuePeriodForDemo;

				case RestrictionId.Demo:
					return Resources.RestrictionDemo;

				default:
					return Resources.RestrictionUnknown;
			}
		}
	}
}
