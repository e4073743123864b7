using System;

namespace AlveNix.Mellalio.Core.XmlRpc {
	/// <summary>
	/// Chooses whether an unmapped member is ignored or raises an error.
	/// </summary>
	enum MappingAction {
		Ignore,
		Error
	}

	/// <summary>
	/// Flags combine with bitwise OR; All sets bits 0x0001 through 0x4000, covering unlisted
	/// options too.
	/// </summary>
	[Flags]
	enum XmlRpcNonStandard {
		None = 0x0000,
		AllowStringFaultCode = 0x0001,
		AllowNonStandardDateTime = 0x0002,
		IgnoreDuplicateMembers = 0x0004,
		MapZerosDateTimeToMinValue = 0x0008,
		MapEmptyDateTimeToMinValue = 0x0010,
		AllowInvalidHTTPContent = 0x0020,
		All = 0x7fff
	}

	enum XmlRpcType {
		tInvalid,
		tInt32,
		tBoolean,
		tString,
		tDouble,
		tDateTime,
		tBase64,
		tStruct,
		tHashtable,
		tArray,
		tMultiDimArray,
		tVoid
	}

	struct Fault {
		public int faultCode;
		public string faultString;
	}
}
