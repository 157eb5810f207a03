/*
 * Defines integer ids for licensed modules and maps each id to a localized display name read from
 * the resource strings. The ids are the keys of License's per-module restriction dictionary and
 * its moduleNames map, so a value must match what stored licenses carry. License.ToString calls
 * GetName when a license has no name of its own for a module, and
 * License.PopulateFeatureAllowances looks up the RegionalFeatures entry.
 */
using Brarovo.Licensing.Core.Properties;

namespace Brarovo.Licensing.Core
{
	/// <summary>
	/// Описывает идентификаторы компонентов, которые могут участвовать в проверке при запуске
	/// и должны лицензироваться.
	///
	/// Иерархия модулей выглядит так:
	/// Server
	/// FullEdition
	///   FrontOfficeTableService
	///   BackOffice
	///   Integration
	///   FrontOfficeFastFood
	///   Delivery
	///   GasDispenser
	///   Finance
	///   Personnel
	///   Kitchen
	///   VideoSecurity
	///   SousChef
	///   CallCenter
	///   RmsChainConnector
	///   CheckOut
	///   Logistics
	///   PbxCallCenter
	///   RestApi
	///     ApiEmployees
	///     ApiEvents
	///   DeliveryMobile
	///     DeliveryMobileFiscal
	/// ChainOperation
	/// </summary>
	public static class ModuleId
	{
		#region services modules

		///<summary>
		/// Ограничение для сервера.
		///</summary>
		public const int Server = 0;

		/// <summary>
		/// Ограничение для полной версии. Родительская категория, не используется при запуске.
		/// </summary>
		public const int FullEdition = 10;

		#endregion

		#region modules for FullEdition

		/// <summary>
		/// The numeric value alone does not encode the hierarchy above: ApiEmployees and ApiEvents
		/// take their own hundreds under RestApi, while DeliveryMobileFiscal is DeliveryMobile plus
		/// one, and no shown code derives a parent from a value.
		/// </summary>
		public const int FrontOfficeFastFood = 100;
		public const int FrontOfficeTableService = 101;
		public const int BackOffice = 200;
		public const int Integration = 300;
		public const int Delivery = 400;
		public const int GasDispenser = 500;
		public const int Finance = 600;
		public const int Personnel = 700;
		public const int Kitchen = 800;
		public const int VideoSecurity = 900;
		public const int MobileReport = 1000;
		public const int SousChef = 1200;
		public const int RmsChainConnector = 1300;
		public const int CallCenter = 1400;
		public const int PbxCallCenter = 1500;
		/// <summary>
		/// PbxFront sits one above PbxCallCenter and is not listed in the hierarchy summary, but
		/// GetName still names it.
		/// </summary>
		public const int PbxFront = 1501;
		public const int CheckOut = 1600;
		public const int Logistics = 1700;
		public const int ShelfManager = 1800;
		public const int RestApi = 2000;
		public const int ApiEmployees = 2100;
		public const int ApiEvents = 2200;
		/// <summary>
		/// Changing any of these values re-keys the module, so restrictions already stored under
		/// the old number no longer match the constant.
		/// </summary>
		public const int DeliveryMobile = 2300;
		public const int DeliveryMobileFiscal = 2301;

		#endregion

		#region modules for ChainOperation

		/// <summary>
		/// ChainOperation is the only constant in its region; no shown code links other modules to
		/// it as children.
		/// </summary>
		public const int ChainOperation = 9001;

		#endregion

		#region modules without parents

		/// <summary>
		/// These modules use large ids outside the hundreds scheme above, and their order in the
		/// source does not follow their values, as Evotor shows.
		/// </summary>
		public const int DeveloperSandboxMode = 21009107;
		public const int PluginDeveloper = 21009108;
		public const int BraratroCard5Front = 21011218;
		public const int BraratroCard5CallCenter = 21011219;
		public const int EgaisUtmSupport = 21013307;

		public const int DeliveryCouriersMap = 29006004;
		public const int Evotor = 21009111;

		/// <summary>
		/// License reads this module's Edition restriction as a hex string, reverses its bits and
		/// treats each set bit's position as an allowed feature index; if the module, restriction
		/// or threshold is missing, IsFeatureEnabled falls back to its caller's default.
		/// </summary>
		public const int RegionalFeatures = 21009110;

		/// <summary>
		/// The lowercase first letter is the constant's actual name, and callers must spell it this
		/// way.
		/// </summary>
		public const int braratroCardMobile = 21022007;

		#endregion

		/// <summary>
		/// Возвращает наименование модуля по Id.
		/// </summary>
		public static string GetName(int moduleId)
		{
			// Ids missing from this switch, such as FullEdition, braratroCardMobile,
			// ShelfManager-era additions and others, print as ModuleUnknown. Add a case with each
			// new constant.
			switch (moduleId)
			{
				// Every case label must be a distinct constant value, so two modules with the same
				// number would stop this switch from compiling.
				case Server:
					return Resources.ModuleServer;
				case FrontOfficeFastFood:
					return Resources.ModuleFrontOfficeFastFood;
				case FrontOfficeTableService:
					return Resources.ModuleFrontOfficeTableService;
				case BackOffice:
					return Resources.ModuleBackOffice;
				case Integration:
					return Resources.ModuleIntegration;
				case Delivery:
					return Resources.ModuleDelivery;
				case GasDispenser:
					return Resources.ModuleGasDispenser;
				case Finance:
					return Resources.ModuleFinance;
				case Personnel:
					return Resources.ModulePersonnel;
				case Kitchen:
					return Resources.ModuleKitchen;
				case VideoSecurity:
					return Resources.ModuleVideoSecurity;
				case MobileReport:
					return Resources.ModuleMobileReport;
				case SousChef:
					return Resources.ModuleSousChef;
				case RmsChainConnector:
					return Resources.ModuleRmsChainConnector;
				case CallCenter:
					return Resources.ModuleCallCenter;
				case PbxCallCenter:
					return Resources.ModulePbxCallCenter;
				case PbxFront:
					return Resources.ModulePbxFront;
				case CheckOut:
					return Resources.ModuleCheckOut;
				case Logistics:
					return Resources.ModuleLogistics;
				case ShelfManager:
					return Resources.ModuleShelfManager;
				case RestApi:
					return Resources.ModuleRestApi;
				case ApiEmployees:
					return Resources.ModuleApiEmployees;
				case ApiEvents:
					return Resources.ModuleApiEvents;
				case DeliveryMobile:
					return Resources.ModuleDeliveryMobile;
				case DeliveryMobileFiscal:
					return Resources.ModuleDeliveryMobileFiscal;

				case ChainOperation:
					return Resources.ModuleChainOperation;

				case DeveloperSandboxMode:
					return Resources.ModuleDeveloperSandboxMode;
				case PluginDeveloper:
					return Resources.ModulePluginDeveloper;
				case BraratroCard5Front:
					return Resources.ModuleBraratroCard5Front;
				case BraratroCard5CallCenter:
					return Resources.ModuleBraratroCard5CallCenter;
				case EgaisUtmSupport:
					return Resources.ModuleEgaisUtmSupport;
					
				case DeliveryCouriersMap:
					return Resources.ModuleDeliveryCouriersMap;
				// This case reads the resource key "Evotor", not a key with the Module prefix that
				// the other cases use.
				case Evotor:
					return Resources.Evotor;
				case RegionalFeatures:
					return Resources.ModuleRegionalFeatures;
				// Any id without a case, including ids a license carries that this class does not
				// define, gets the single ModuleUnknown text, so several such modules print
				// identically.
				default:
					return Resources.ModuleUnknown;
			}
		}
	}
}
