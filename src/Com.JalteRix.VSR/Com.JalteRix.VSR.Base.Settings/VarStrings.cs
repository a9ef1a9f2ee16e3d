/*
 * Describes a product variant through naming, registry, event log and license-folder strings.
 * Instances come from the internal factories, since every setter except ProductName's is private.
 */
namespace Com.JalteRix.VSR.Base.Settings
{
	public class VarStrings
	{
		public string ProductName { get; internal set; }
		public string ServiceName { get; private set; }
		public string Registry { get; private set; }
		public bool Registry32 { get; private set; }
		public string ProductDir { get; private set; }
		public string EventlogSource { get; private set; }
		public string LicenseDir { get; private set; }

		internal static VarStrings AsDefaults()
		{
			return new VarStrings
			{
				ProductName = AppStrings.ProductName_SUA,
				ServiceName = AppStrings.ProductName_SUA,
				Registry = string.Empty,
				Registry32 = false,
				ProductDir = AppStrings.ProductName_SUA,
				EventlogSource = string.Empty,
				LicenseDir = string.Empty
			};
		}

		internal static VarStrings AsAdminTeamEditionApp()
		{
			// Team edition variants start from the defaults and replace only ProductName and
			// ProductDir. ServiceName therefore stays ProductName_SUA, and Registry,
			// EventlogSource and LicenseDir stay empty.
			VarStrings vars = VarStrings.AsDefaults();
			vars.ProductName = AppStrings.ProductName_Admin;
			vars.ProductDir = AppStrings.ProductDir_Admin;
			return vars;
		}

		internal static VarStrings AsOperatorTeamEditionApp()
		{
			VarStrings vars = VarStrings.AsDefaults();
			vars.ProductName = AppStrings.ProductName_Operator;
			vars.ProductDir = AppStrings.ProductDir_Operator;
			return vars;
		}

		internal static VarStrings AsServiceApp()
		{
			return new VarStrings
			{
				ProductName = AppStrings.ProductName_SVC,
				ServiceName = AppStrings.ServiceName_SVC,
				Registry = AppStrings.Registry_SVC,
				Registry32 = AppStrings.Registry_SVC32,
				ProductDir = AppStrings.ProductDir_SVC,
				EventlogSource = AppStrings.EventlogSource,
				LicenseDir = AppStrings.DefaultLicenseDir
			};
		}

		internal static VarStrings AsNetworkServiceApp()
		{
			// Shares registry, product folder and license folder with AsServiceApp, differing only
			// in product name, service name and event log source.
			return new VarStrings
			{
				ProductName = AppStrings.NW_ProductName,
				ServiceName = AppStrings.NW_ServiceName,
				Registry = AppStrings.Registry_SVC,
				Registry32 = AppStrings.Registry_SVC32,
				ProductDir = AppStrings.ProductDir_SVC,
				EventlogSource = AppStrings.NW_EventlogSource,
				LicenseDir = AppStrings.DefaultLicenseDir
			};
		}
	}
}
