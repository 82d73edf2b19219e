namespace EvbeDex.Utility
{
	/// <summary>
	/// Stores the charset to Java encoding value mappings.
	/// </summary>
	public enum Charset
	{
		/// <summary>
		/// No charset.
		/// </summary>
		None = 0,
		/// <summary>
		/// ISO_8859_1 
		/// </summary>
		Iso_8859_1,
		/// <summary>
		/// ISO_8859_2 
		/// </summary>
		Iso_8859_2,
		/// <summary>
		/// ISO_8859_3 
		/// </summary>
		Iso_8859_3,
		/// <summary>
		/// ISO_8859_4 
		/// </summary>
		Iso_8859_4,
		/// <summary>
		/// ISO_8859_5 
		/// </summary>
		Iso_8859_5,
		/// <summary>
		/// ISO_8859_6 
		/// </summary>
		Iso_8859_6,
		/// <summary>
		/// ISO_8859_7 
		/// </summary>
		Iso_8859_7,
		/// <summary>
		/// ISO_8859_8 
		/// </summary>
		Iso_8859_8,
		/// <summary>
		/// ISO_8859_9 
		/// </summary>
		Iso_8859_9,
		/// <summary>
		/// ISO_8859_10
		/// </summary>
		Iso_8859_10,
		/// <summary>
		/// ISO_8859_11
		/// </summary>
		Iso_8859_11,
		/// <summary>
		/// ISO_8859_13
		/// </summary>
		Iso_8859_13,
		/// <summary>
		/// ISO_8859_14
		/// </summary>
		Iso_8859_14,				
		/// <summary>
		/// ISO_8859_15
		/// </summary>
		Iso_8859_15,
		/// <summary>
		/// Windows_1250
		/// </summary>
		Windows_1250,
		/// <summary>
		/// Windows_1251
		/// </summary>
		Windows_1251,
		/// <summary>
		/// Windows_1252
		/// </summary>
		Windows_1252,
		/// <summary>
		/// Windows_1253
		/// </summary>
		Windows_1253,
		/// <summary>
		/// Windows_1254
		/// </summary>
		Windows_1254,
		/// <summary>
		/// Windows_1255
		/// </summary>
		Windows_1255,
		/// <summary>
		/// Windows_1256
		/// </summary>
		Windows_1256,
		/// <summary>
		/// Windows_1257
		/// </summary>
		Windows_1257,
		/// <summary>
		/// Windows_1258
		/// </summary>
		Windows_1258,
		/// <summary>
		/// KOI8_R
		/// </summary>
		Koi8_R		
	};
	/// <summary>
	/// Specificies the subtype (B or Q) of the unstructured header.
	/// </summary>
	public enum EncodingSubtype
	{
		/// <summary>
		/// Indicates a B type header.
		/// </summary>
		B,
		/// <summary>
		/// Indicates a Q type header.
		/// </summary>
		Q
	}
}
