/*
 * Validates vehicle identification numbers and derives values from them. FindValidVinInRawText
 * strips spaces and scans the text for the first 17-character window that VinIsValid accepts.
 * VinIsValid checks the characters and then, unless the cached appraisal lookups report country
 * "AUS", checks the weighted check digit at index 8 using GetVinCharacterValue and
 * GetVinPositionValue. ConvertToSquishVin and GetYearListFromVinDigitTen read fixed positions of a
 * VIN; the latter maps index 9 to candidate model years.
 */
using IXBENO.Mobile.Service.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using IXBENO.Mobile.TaskQueueing;

namespace IXBENO.Mobile
{
	public static class VinHelper
	{
		public static string FindValidVinInRawText(string text)
		{
			text = text.Replace (" ", string.Empty);
			if (text.Length == 17 && VinIsValid (text)) {
				return text;
			} 
			if (text.Length > 17) {
				// Windows start at each index from 0 to Length-17, so 20 characters give 4
				// windows. The window is returned in its original case, even though VinIsValid
				// compares in upper case.
				for (int index = 0; index <= text.Length - 17; index++) {
					if (VinIsValid (text.Substring (index, 17))) {
						return text.Substring (index, 17);
					}
				}
			}
			return string.Empty;
		}

		public static bool VinIsValid(string vin)
        {
			// checks for proper 17 chars, letters and numbers, and invalid letters
			if (string.IsNullOrWhiteSpace (vin)) {
				return false;
			}
			vin = vin.Trim().ToUpper();
			bool validLettersAndDigits = true;
			foreach (char ch in vin) {
				// char.IsLetterOrDigit also accepts non-ASCII letters, which later map to value 0
				// in GetVinCharacterValue.
				validLettersAndDigits = char.IsLetterOrDigit (ch);
				if (!validLettersAndDigits) {
					break;
				}
			}
			if (vin.Length != 17 || vin.Contains ("I") || vin.Contains ("O") || vin.Contains ("Q") || vin [9] == 'Z' || !validLettersAndDigits) {
				return false;
			}
			// no country-specific checks on australian vins
			if (DiskCache.AppraisalLookups.Content.CountryCode == "AUS") {
				return true;
			}
			// the check digit really determines validity
    		// in the united states (not necessarily true in other countries)
            
			int checkSum = 0;
			string validVin = vin.Trim();
			string checkDigit = validVin.Substring (8, 1);
			// The check digit position is set to "0"; its weight is 0 anyway, so it adds nothing
			// to the sum.
			validVin = validVin.Substring (0, 8) + "0" + validVin.Substring (9);
            
			for (int index = 0; index < validVin.Length; index++)
            {
				int positionValue = GetVinPositionValue (index);
				int characterValue = GetVinCharacterValue (validVin.Substring (index, 1) [0]);
				checkSum += positionValue * characterValue;
			}
			// For example, a weighted sum of 351 gives 351 % 11 = 10, so the check digit must be
			// "X"; a sum of 100 gives 1, which matches a check digit of "1".
			checkSum %= 11;

			if (checkSum.ToString () == checkDigit || (checkSum == 10 && checkDigit == "X")) {
				return true;
			}
			return false;
		}

		static int GetVinCharacterValue(char character)
        {
			int value;
			int.TryParse (character.ToString(), out value);
			// A zero result means either the character '0' or a non-digit, so letters are mapped
			// only in that case. Unlisted characters, including I, O and Q (already rejected by
			// VinIsValid), stay 0.
			if (value == 0) {
				switch (character) {
				case 'A':
				case 'J':
					value = 1;
					break;
				case 'B':
				case 'K':
				case 'S':
					value = 2;
					break;
				case 'C':
				case 'L':
				case 'T':
					value = 3;
					break;
				case 'D':
				case 'M':
				case 'U':
					value = 4;
					break;
				case 'E':
				case 'N':
				case 'V':
					value = 5;
					break;
				case 'F':
				case 'W':
					value = 6;
					break;
				case 'G':
				case 'P':
				case 'X':
					value = 7;
					break;
				case 'H':
				case 'Y':
					value = 8;
					break;
				case 'R':
				case 'Z':
					value = 9;
					break;
				default:
					break;
				}
			}
			return value;
		}

		static int GetVinPositionValue(int index)
		{
			// Weights for indexes 0–16 are 8,7,6,5,4,3,2,10,0,9,8,7,6,5,4,3,2. Index 8 holds the
			// check digit and weighs 0, and any index outside 0–16 also gives 0.
			int positionValue = 0;
			switch (index)
			{
			case 0:
				positionValue = 8;
				break;
			case 1:
				positionValue = 7;
				break;
			case 2:
				positionValue = 6;
				break;
			case 3:
				positionValue = 5;
				break;
			case 4:
				positionValue = 4;
				break;
			case 5:
				positionValue = 3;
				break;
			case 6:
				positionValue = 2;
				break;
			case 7:
				positionValue = 10;
				break;
			case 8:
				positionValue = 0;
				break;
			case 9:
				positionValue = 9;
				break;
			case 10:
				positionValue = 8;
				break;
			case 11:
				positionValue = 7;
				break;
			case 12:
				positionValue = 6;
				break;
			case 13:
				positionValue = 5;
				break;
			case 14:
				positionValue = 4;
				break;
			case 15:
				positionValue = 3;
				break;
			case 16:
				positionValue = 2;
				break;
			}
			return positionValue;
		}

		/// <summary>
		/// Converts a valid VIN to a potentially non-valid squish VIN: the first eight
		/// characters and the year and plant digits, without the check digit and the serial number.
		/// </summary>
		/// <returns>Squish VIN</returns>
		/// <param name="vin">a valid VIN</param>
		public static string ConvertToSquishVin(string vin)
        {
			// Invalid input yields an empty string; valid input always yields 10 characters
			// (indexes 0–7, then 9–10). Because validity can include the checksum, the same VIN
			// can give a result or an empty string depending on the cached country code.
			if (!VinIsValid (vin)) {
				return string.Empty;
			}
			vin = vin.Trim ().ToUpper ();
			return vin.Substring (0, 8) + vin.Substring (9, 2);
		}
	
		public static List<int> GetYearListFromVinDigitTen(string vin)
		{
			string digit;
			if (string.IsNullOrWhiteSpace (vin)) {
				digit = string.Empty;
			} else {
				// Any trimmed length of 17 or more takes index 9; shorter, null or blank input
				// gives an empty digit and so an empty list.
				if (vin.ToUpperInvariant ().Trim ().Length < 17) {
					digit = string.Empty;
				} else {
					digit = vin.ToUpperInvariant ().Trim () [9].ToString ();
				}
			}

			return GetYearListFromYearDigit (digit);
		}

		public static List<int> GetYearListFromYearDigit(string digit)
		{
			List<int> years;
			// Each code maps to two years 30 apart; codes not listed, such as "0", "I", "O", "Q",
			// "U" or "Z", give an empty list.
			switch (digit) {
			case "A":
				years = new List<int>{ 1980, 2010};
				break;
			case "B":
				years = new List<int>{ 1981, 2011};
				break;
			case "C":
				years = new List<int>{ 1982, 2012};
				break;
			case "D":
				years = new List<int>{ 1983, 2013};
				break;
			case "E":
				years = new List<int>{ 1984, 2014};
				break;
			case "F":
				years = new List<int>{ 1985, 2015};
				break;
			case "G":
				years = new List<int>{ 1986, 2016};
				break;
			case "H":
				years = new List<int>{ 1987, 2017};
				break;
			case "J":
				years = new List<int>{ 1988, 2018};
				break;
			case "K":
				years = new List<int>{ 1989, 2019};
				break;
			case "L":
				years = new List<int>{ 1990, 2020};
				break;
			case "M":
				years = new List<int>{ 1991, 2021};
				break;
			case "N":
				years = new List<int>{ 1992, 2022};
				break;
			case "P":
				years = new List<int>{ 1993, 2023};
				break;
			case "R":
				years = new List<int>{ 1994, 2024};
				break;
			case "S":
				years = new List<int>{ 1995, 2025};
				break;
			case "T":
				years = new List<int>{ 1996, 2026};
				break;
			case "V":
				years = new List<int>{ 1997, 2027};
				break;
			case "W":
				years = new List<int>{ 1998, 2028};
				break;
			case "X":
				years = new List<int>{ 1999, 2029};
				break;
			case "Y":
				years = new List<int>{ 2000, 2030};
				break;
			case "1":
				years = new List<int>{ 2001, 2031};
				break;
			case "2":
				years = new List<int>{ 2002, 2032};
				break;
			case "3":
				years = new List<int>{ 2003, 2033};
				break;
			case "4":
				years = new List<int>{ 2004, 2034};
				break;
			case "5":
				years = new List<int>{ 2005, 2035};
				break;
			case "6":
				years = new List<int>{ 2006, 2036};
				break;
			case "7":
				years = new List<int>{ 2007, 2037};
				break;
			case "8":
				years = new List<int>{ 2008, 2038};
				break;
			case "9":
				years = new List<int>{ 2009, 2039};
				break;
			default:
				years = new List<int> ();
				break;
			}
			// Drops years more than two past the clock's current year. For example, if
			// DateTime.Now.Year is 2021, 2024 is removed and "R" yields only 1994.
			years.RemoveAll (x => x > DateTime.Now.Year + 2);
			return years;
		}
	}
}
