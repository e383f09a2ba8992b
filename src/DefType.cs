/*
 * Declares the enums for wiring mode, display modes, communication state and measurement channel.
 */
namespace PQA_PC
{
	/// <summary>
	/// 결선 종류
	/// </summary>
	public enum ConnMode
	{
		/// <summary>
		/// Member names start with an underscore because C# identifiers cannot begin with a digit.
		/// The Description attribute keeps the plain label, for example "3P4W".
		/// </summary>
		[System.ComponentModel.Description("3P4W")]
		_3P4W = 0,
		[System.ComponentModel.Description("3P3W")]
		_3P3W = 1,
		[System.ComponentModel.Description("3P3W2M")]
		_3P3W2M = 2,
		[System.ComponentModel.Description("1P2W")]
		_1P2W = 3,
		[System.ComponentModel.Description("1P3W")]
		_1P3W = 4,
		[System.ComponentModel.Description("3P4WHL")]
		_3P4WHL = 5,
	}

	public enum DpiType
	{
		Effective = 0,
		Angular = 1,
		Raw = 2,
	}

	public enum EventDisplayMode
	{
		Raw,
		PerLine,
		Polyphase
	}

	public enum HarmonicsDisplayMode
	{
		Harmonics,
		Interharmonics
	}

	public enum PercentageMode
	{
		Fundamental,
		RMS
	}

	/// <summary>
	/// Communication State
	/// </summary>
	public enum CommState
	{
		NotInit,
		NotConnected,
		UsbConnected,
		BluetoothConnected
	}

	/// <summary>
	/// 측정 채널
	/// </summary>
	public enum MeterCh
	{
		/// <summary>
		/// There are no explicit values, so members count up from UN = 0 to None = 26. Inserting a
		/// member shifts the number of every member after it.
		/// </summary>
		UN,
		U1,
		U2,
		U3,
		IN,
		I1,
		I2,
		I3,
		U12,
		U23,
		U31,
		P1,
		P2,
		P3,
		S1,
		S2,
		S3,
		Q1,
		Q2,
		Q3,
		UUNB,
		UUNB0,
		IUNB,
		IUNB0,
		AVG,
		SUM,
		None
	};
}
