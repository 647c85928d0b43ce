/*
 * Numeric identifiers for object classes, commands and component errors, so callers can pass named
 * values where the COM interface takes plain integers. The numbers carry the meaning, not the
 * member order, so an existing value must not change.
 */
namespace Garmetec.LNS.Plugin
{
	/// <summary>
	/// Backed by short, so each value fits in 16 bits and widens to an int parameter without loss.
	/// Members are listed alphabetically, not by number: ObjectServer is 0 and Network is 1, and
	/// most collections sit one above their item, as with Account 54 and Accounts 55.
	/// </summary>
	public enum EnumClassIds : short
	{
		Account = 54,
		Accounts = 55,
		Alias = 58,
		Aliases = 59,
		AppDevice = 7,
		AppDevices = 8,
		Application = 70,
		BufferConfiguration = 56,
		BuildTemplate = 34,
		BuildTemplates = 35,
		Channel = 12,
		Channels = 13,
		ComponentApp = 30,
		ComponentApps = 31,
		ConfigProp = 26,
		ConfigProps = 27,
		ConnectDescTemplate = 42,
		ConnectDescTemplates = 43,
		Connections = 18,
		CreditInfo = 53,
		DatabaseValidationErrorInstance = 92,
		DatabaseValidationErrorSummaries = 91,
		DatabaseValidationErrorSummary = 90,
		DatabaseValidationReport = 89,
		DataPoint = 72,
		DataValue = 49,
		DetailInfo = 48,
		DeviceTemplate = 36,
		DeviceTemplates = 37,
		Error = 44,
		Extension = 50,
		Extensions = 51,
		FileTransfer = 57,
		FormatLocale = 95,
		FormatLocales = 96,
		FormatSpec = 73,
		HardwareTemplate = 32,
		HardwareTemplates = 33,
		Interface = 19,
		Interfaces = 20,
		LdrfLanguage = 83,
		LdrfLanguages = 84,
		LonMarkAlarm = 45,
		LonMarkObject = 28,
		LonMarkObjects = 29,
		MessageTag = 24,
		MessageTags = 25,
		MonitorSet = 74,
		MonitorSets = 75,
		MsgMonitorOptions = 76,
		MsgMonitorPoint = 77,
		MsgMonitorPoints = 78,
		Network = 1,
		NetworkInterface = 14,
		NetworkInterfaces = 15,
		NetworkResources = 93,
		Networks = 2,
		NetworkServiceDevice = 40,
		NetworkServiceDevices = 41,
		NetworkVariable = 22,
		NetworkVariableField = 47,
		NetworkVariables = 23,
		NvMonitorOptions = 79,
		NvMonitorPoint = 80,
		NvMonitorPoints = 81,
		ObjectServer = 0,
		ObjectStatus = 46,
		PingIntervals = 69,
		ProgramTemplate = 38,
		ProgramTemplates = 39,
		RecoveryStatus = 52,
		Router = 9,
		Routers = 10,
		RouterSide = 11,
		ServiceStatus = 85,
		SourceAddress = 82,
		Subnet = 16,
		Subnets = 17,
		Subsystem = 5,
		Subsystems = 6,
		System = 3,
		Systems = 4,
		TemplateLibrary = 21,
		TestInfo = 71,
		TypeSpec = 94,
		UpgradeInfo = 87,
		UpgradeInfos = 88,
		UpgradeStatus = 86
	};

	/// <summary>
	/// default(EnumCommandIds) is None because None holds 0, and the alphabetical listing puts New
	/// (1) after MonitorRecovery (61).
	/// </summary>
	public enum EnumCommandIds : int
	{
		None = 0,
		Browse = 20,
		BuildImage = 10,
		Calibrate = 14,
		Commission = 11,
		Configure = 13,
		Connect = 15,
		Control = 22,
		Debug = 35,
		EditSource = 2,
		Load = 12,
		Monitor = 21,
		MonitorRecovery = 61,
		New = 1,
		Offline = 31,
		Online = 30,
		Properties = 24,
		Recover = 60,
		Register = 50,
		Replace = 41,
		Report = 23,
		Reset = 32,
		Test = 33,
		Uninstall = 40,
		Unregister = 51,
		UserStart = 10000,
		Wink = 34
	};

	public enum EnumComponentErrs : short
	{
		Generic = 20000,
		/// <summary>
		/// The implicit values count up from Generic, so Init is 20001 and CantGetProperty is
		/// 20007, and inserting a member here shifts every later code.
		/// </summary>
		Init,
		WriteNotSupported,
		InvalidCommandId,
		InvalidObjectType,
		CantFindObject,
		CantSetProperty,
		CantGetProperty,
		ScopeNotSupported,
		ScopeInvalid
	};
}
