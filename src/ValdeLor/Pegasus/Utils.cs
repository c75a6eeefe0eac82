/*
 * Static helpers for XML text output, NMEA-style coordinate conversion, array slicing, a stepped
 * numeric code for durations and Luhn check digits. The methods are independent except that
 * PrintXml reformats the output of ToString, and CheckLUHN calls GetLUHN, which relies on
 * CharacterMap for both digit values and the modulus. Several methods catch exceptions, log a
 * timestamped line to the console and return a default (null, empty string or 0).
 */
namespace ValdeLor.Pegasus;

public static class Utils
{
	
	public static byte[] ToByteArray(string str) 
	{ 
		// ASCIIEncoding gives one byte per character and replaces each character outside the 7-bit
		// range with '?'.
		return new System.Text.ASCIIEncoding().GetBytes(str); 
	}

	public static string ToString(System.Xml.XmlDocument xdDoc)
    {
		string sRet = null;
		try
        {
            using (var swStringWriter = new System.IO.StringWriter())
            {
                // The XML declaration is left out so only the document content is returned; on any
                // exception the result stays null.
                var xwsSettings = new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true };
                using (var xmlTW = System.Xml.XmlWriter.Create(swStringWriter, xwsSettings))
                {
                    xdDoc.WriteTo(xmlTW);
                    xmlTW.Flush();
                    sRet = swStringWriter.GetStringBuilder().ToString();
                }
            }
        } catch (System.Exception ex)
        {
            System.Console.WriteLine("{0} {1}.{2}() {3}", System.DateTime.Now.ToString("HH:mm:ss.fff"), System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
        }
        return (sRet);
	}

	public static string PrintXml(System.Xml.XmlDocument xdDoc)
    {
		string sRet = null;
        var ms = new System.IO.MemoryStream();
        var xmlTW = new System.Xml.XmlTextWriter(ms, System.Text.Encoding.Unicode);
        var xmldoc = new System.Xml.XmlDocument();
        try
        {
            // The compact text from ToString is reloaded and rewritten with indentation into a
            // UTF-16 memory stream, then read back with a trailing CRLF; if ToString returned
            // null, LoadXml throws and null is returned.
            xmldoc.LoadXml(ToString(xdDoc));
            xmlTW.Formatting = System.Xml.Formatting.Indented;
            xmldoc.WriteContentTo(xmlTW);
            xmlTW.Flush();
            ms.Flush();
            ms.Position = 0;
            var sr = new System.IO.StreamReader(ms);
            sRet = sr.ReadToEnd();
            sRet += "\r\n";
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine("{0} {1}.{2}() {3}", System.DateTime.Now.ToString("HH:mm:ss.fff"), System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
        }
        ms.Close();
        xmlTW.Close();
        return sRet;
	}

	public static bool NMEAToDecimalDegrees(string sValue, out double rDegrees)
    {
		bool bRet = false;
		rDegrees = 0;
		if (double.TryParse(sValue, out var rValue))
        {
			// Input is ddmm.mmm: "3351.5" gives 33.515, so 33 whole degrees plus 0.515*100/60 =
			// 0.85833, result 33.85833. A negative value keeps its sign in both parts; unparsable
			// input returns false with 0.
			rValue = rValue / 100;
			rDegrees = System.Math.Truncate(rValue);
			var rMinutes = (rValue - rDegrees) * 100/60;
			rDegrees = rDegrees + rMinutes;
			bRet = true;
		}
		return bRet;
	}

	public static string DecimalDegreesToNMEA(double rDegrees, bool bLatitude)
    {
		string sRet = string.Empty;
		try
        {
            var rValue = System.Math.Abs(rDegrees);
            var rDeg = System.Math.Truncate(rValue);
            var rMin = (rValue - rDeg) * 60;
            // Example: -33.85833 as a latitude gives 33 degrees and 51.4998 minutes, formatted
            // "-3351.49980"; longitudes pad degrees to three digits, and zero or positive values
            // get a leading '+'.
            sRet = $"{(rDegrees >= 0 ? "+" : "-")}{rDeg.ToString(bLatitude ? "00" : "000")}{rMin.ToString("00.00000")}";
        } catch (System.Exception ex)
        {
            System.Console.WriteLine("{0} {1}.{2}() {3}", System.DateTime.Now.ToString("HH:mm:ss.fff"), System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
        }
        return sRet;
	}

	/// <summary>
	/// Copies nLength elements starting at nIndex into a new array; Array.Copy throws if that range
	/// runs past the end of aData.
	/// </summary>
	public static T[] SubArray<T>(this T[] aData , int nIndex , int nLength)
    {
		T[] aRet = new T[nLength];
		System.Array.Copy(aData, nIndex, aRet, 0, nLength);
		return aRet;
	}
	 
	internal static int MMToMinutes(int nValue)
    {
		int nReturn = 0;
		try
        {
            // Stepped scale: codes 1-15 are minutes one-for-one, 16-24 step 5 minutes (up to 60),
            // 25-30 step 10 (up to 120), 31-46 step 15 (up to 360), 47-66 step 30 (up to 960).
            // E.g. 20 gives 15 + 5*5 = 40. Codes above 66 fall through to 0.
            if (nValue <= 0)
                nReturn = 0;
            else if (nValue <= 15)
                nReturn = nValue;
            else if (nValue <= 24)
                nReturn = 15 + ((nValue - 15) * 5);
            else if (nValue <= 30)
                nReturn = 60 + ((nValue - 24) * 10);
            else if (nValue <= 46)
                nReturn = 120 + ((nValue - 30) * 15);
            else if (nValue <= 66)
                nReturn = 360 + ((nValue - 46) * 30);
        } catch (System.Exception ex)
        {
            System.Console.WriteLine("{0} {1}.{2}() {3}", System.DateTime.Now.ToString("HH:mm:ss.fff"), System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
        }
        return nReturn;
	}

	internal static int MMFromMinutes(int nMinutes)
    {
		int nReturn = 0;
		try
        {
            // Inverse of MMToMinutes; integer division rounds down to the lower step, e.g. 42
            // gives 15 + 27/5 = 20, which maps back to 40 minutes. Minutes above 960 return 0.
            if (nMinutes <= 0)
                nReturn = 0;
            else if (nMinutes <= 15)
                nReturn = nMinutes;
            else if (nMinutes <= 60)
                nReturn = 15 + ((nMinutes - 15) / 5);
            else if (nMinutes <= 120)
                nReturn = 24 + ((nMinutes - 60) / 10);
            else if (nMinutes <= 360)
                nReturn = 30 + ((nMinutes - 120) / 15);
            else if (nMinutes <= 960)
                nReturn = 46 + ((nMinutes - 360) / 30);
        } catch (System.Exception ex)
        {
            System.Console.WriteLine("{0} {1}.{2}() {3}", System.DateTime.Now.ToString("HH:mm:ss.fff"), System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
        }
        return nReturn;
	}

	/// <summary>
	/// Maps '0'-'9' to 0-9; its count, 10, is also the modulus used in GetLUHN.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<char, int> CharacterMap
		= "0123456789".Select((x, i) => (x, i)).ToDictionary(x => x.x, x => x.i);
	
	public static bool CheckLUHN(string sNumber)
    {
		bool bRet = false;
		if (!string.IsNullOrWhiteSpace(sNumber) && sNumber.Length >= 2)
        {
			// The last character is the check digit, and '& 0x0F' turns an ASCII digit into its
			// value. Null, blank or one-character input returns false, but a non-digit in the body
			// makes GetLUHN throw out of this method.
			bRet = GetLUHN(sNumber.Substring(0, sNumber.Length - 1)) == (sNumber[sNumber.Length - 1] & 0x0F);
		}
		return bRet;
	}

	public static int GetLUHN(string sValue)
	{
		if (!sValue.All(CharacterMap.ContainsKey))
		{
			throw new ArgumentException("Value contains invalid characters", nameof(sValue));
		}

		int nDivisor = CharacterMap.Count;
		bool bEveryOtherIndex = true;
		int nSum = 0;

		// Walking from the right, the first payload digit is doubled and then every second one; a
		// doubled value of 10 or more becomes its digit sum via %10 + 1, so 16 becomes 7.
		foreach (char ch in sValue.Reverse())
		{
			int nVal = CharacterMap[ch];

			if (bEveryOtherIndex)
			{
				nVal *= 2;
				if (nVal >= nDivisor)
				{
					nVal = nVal % nDivisor + 1;
				}
			}

			bEveryOtherIndex = !bEveryOtherIndex;
			nSum += nVal;
		}

		// The outer modulus maps 10 to 0. E.g. for "7992739871" the doubled digits give 2+7+6+4+9
		// = 28 and the rest give 39, so the sum is 67 and the check digit is 3.
		return (nDivisor - (nSum % nDivisor)) % nDivisor;
	}

}
