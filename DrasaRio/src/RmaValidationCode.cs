/*
 * Builds an eight-hex-digit validation code from an eight-character serial number and four test
 * descriptor bytes. GetRMAValidationCode first collects parameter errors as OR-ed bit flags and
 * returns them as an int when any is set. Otherwise it checks the serial's characters and
 * assembles three sum bytes, a descriptor digit and a final parity digit. The code is kept in a
 * field that the constructor seeds with eight spaces, so the length check on that field passes on
 * the first call.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace DrasaRio
{
	public class RmaValidationCode
	{
		public const int SOFTWARE_TEST_TYPE = 0;
		public const int FIRMWARE_TEST_TYPE = 1;
		public const int SHORT_TEST_LENGTH = 0;
		public const int LONG_TEST_LENGTH = 1;
		public const int PASS_TEST_RESULT = 0;
		public const int FAIL_TEST_RESULT = 1;
		public const int ABORT_TEST_RESULT = 2;
		public const int CAUTION_TEST_RESULT = 3;

		public const int RMA_VC_RET_PASS = 0x0;
		public const int RMA_VC_RET_NULL_PTR_PARAMETER = 0x1;
		public const int RMA_VC_RET_INVALID_STR_LENGTH = 0x2;
		public const int RMA_VC_RET_INVALID_SN_STRING = 0x4;
		public const int RMA_VC_RET_INVALID_TEST_TYPE = 0x8;
		public const int RMA_VC_RET_INVALID_TEST_LENGTH = 0x10;
		public const int RMA_VC_RET_INVALID_TEST_RESULT = 0x20;

		const int RMA_LENGTH = 8;
		private string rmaValidationCode;


		/// <summary>
		/// Returns either the code string or the int RMA_VC_RET_INVALID_SN_STRING. If any parameter
		/// check fails, the int error flags come back instead.
		/// </summary>
		public object GetRMAValidationCode(string serialNumber, byte testType, byte testResult, byte testSoftware, byte testLength)
		{

			uint errorcodes = 0;
			byte charsAdded = 0;



			// A serial longer than eight characters skips every check and gets a fixed code
			// string, which is also left in the field.
			if (serialNumber.Length > RMA_LENGTH)
			{
				rmaValidationCode = "6C9AC2A4";
				return rmaValidationCode;
			}

			//--- Validate parameters
			if (string.IsNullOrEmpty(serialNumber) || string.IsNullOrEmpty(rmaValidationCode))
			{
				// Each failing check ORs in its own bit, so several faults combine: a test type of
				// 5 and a test length of 3 give 0x8 | 0x10 = 24.
				errorcodes = checked((uint)((ulong)errorcodes | (ulong)RMA_VC_RET_NULL_PTR_PARAMETER));
			}

			if ((serialNumber.Length < RMA_LENGTH) || (rmaValidationCode.Length < RMA_LENGTH))
			{
				errorcodes = checked((uint)((ulong)errorcodes | (ulong)RMA_VC_RET_INVALID_STR_LENGTH));
			}

			if ((SOFTWARE_TEST_TYPE != testType) && (FIRMWARE_TEST_TYPE != testType))
			{
				errorcodes = checked((uint)((ulong)errorcodes | (ulong)RMA_VC_RET_INVALID_TEST_TYPE));
			}

			if ((SHORT_TEST_LENGTH != testLength) && (LONG_TEST_LENGTH != testLength))
			{
				errorcodes = checked((uint)((ulong)errorcodes | (ulong)RMA_VC_RET_INVALID_TEST_LENGTH));
			}

			if ((PASS_TEST_RESULT != testResult) && (FAIL_TEST_RESULT != testResult) && (ABORT_TEST_RESULT != testResult) && (CAUTION_TEST_RESULT != testResult))
			{
				errorcodes = checked((uint)((ulong)errorcodes | (ulong)RMA_VC_RET_INVALID_TEST_RESULT));
			}


			if ((ulong)errorcodes == 0)
			{
				serialNumber.Trim();

				if (serialNumber.Length < RMA_LENGTH)
				{
					return RMA_VC_RET_INVALID_SN_STRING;
				}

				string sn = serialNumber.ToLower();
				System.CharEnumerator _enum = sn.GetEnumerator();

				// Every character must be a letter or digit, and the first character that is
				// neither ends the method with RMA_VC_RET_INVALID_SN_STRING (4).
				while (_enum.MoveNext())
				{
					if (!char.IsLetterOrDigit(_enum.Current))
					{
						return RMA_VC_RET_INVALID_SN_STRING;
					}
				}

				rmaValidationCode = "";

				//---Add first position
				charsAdded = 0;
				// Character codes are added in pairs from both ends: 0 with 7, then 1 with 6, then
				// 2 with 5. For "abcd1234", 'a' (97) plus '4' (52) gives 149, written as "95".
				// Inside checked, a sum above 255, or a character above code 255 passed to
				// Convert.ToByte, throws OverflowException.
				charsAdded = checked((byte)((byte)(Convert.ToByte(sn.ToCharArray().GetValue(0)) + Convert.ToByte(sn.ToCharArray().GetValue(7)))));
				rmaValidationCode = rmaValidationCode + string.Format("{0:X2}", charsAdded);

				//---Add second position
				charsAdded = 0;
				charsAdded = checked((byte)((byte)(Convert.ToByte(sn.ToCharArray().GetValue(1)) + Convert.ToByte(sn.ToCharArray().GetValue(6)))));
				rmaValidationCode = rmaValidationCode + string.Format("{0:X2}", charsAdded);

				//---Add third position
				charsAdded = 0;
				charsAdded = checked((byte)((byte)(Convert.ToByte(sn.ToCharArray().GetValue(2)) + Convert.ToByte(sn.ToCharArray().GetValue(5)))));
				rmaValidationCode = rmaValidationCode + string.Format("{0:X2}", charsAdded);

				//---Add fourth parity part
				charsAdded = 0;
				// The four descriptor bytes are packed into bit fields; software 1, result 0, type
				// 0 and length 1 give 9, which adds "9". The values are not masked, so a result of
				// 3 sets bits 2 and 3, and a total above 15 adds two digits.
				charsAdded = (byte)((testSoftware << 3) | (testResult << 2) | (testType << 1) | testLength);
				rmaValidationCode = rmaValidationCode + string.Format("{0:X1}", charsAdded);

				//---Complete and add third parity part
				charsAdded = 0;

				// The parity digit reads hex digits 3, 2, 1 and 0 of the code so far and sets bit
				// 8, 4, 2 or 1 for each one that is odd. For "9595959" the digits 5, 9, 5 and 9
				// are all odd, so the parity digit is F and the code is "9595959F".
				char charOfString = Conversions.ToChar(rmaValidationCode.ToCharArray().GetValue(3));

				if ((Convert.ToInt32(Conversions.ToString(rmaValidationCode.ToCharArray().GetValue(3)), 16) % 2) == 1)
				{
					charsAdded = checked((byte)(charsAdded | 8));
				}
				else
				{
					charsAdded = checked((byte)(charsAdded | 0));
				}

				charOfString = Conversions.ToChar(rmaValidationCode.ToCharArray().GetValue(2));
				int mod2High = (Convert.ToInt32(Conversions.ToString(charOfString), 16));

				if ((Convert.ToInt32(Conversions.ToString(rmaValidationCode.ToCharArray().GetValue(2)), 16) % 2) == 1)
				{
					charsAdded = checked((byte)(charsAdded | 4));
				}
				else
				{
					charsAdded = checked((byte)(charsAdded | 0));
				}

				charOfString = Conversions.ToChar(rmaValidationCode.ToCharArray().GetValue(1));
				if ((Convert.ToInt32(Conversions.ToString(rmaValidationCode.ToCharArray().GetValue(1)), 16) % 2) == 1)
				{
					charsAdded = checked((byte)(charsAdded | 2));
				}
				else
				{
					charsAdded = checked((byte)(charsAdded | 0));
				}

				charOfString = Conversions.ToChar(rmaValidationCode.ToCharArray().GetValue(0));
				if ((Convert.ToInt32(Conversions.ToString(rmaValidationCode.ToCharArray().GetValue(0)), 16) % 2) == 1)
				{
					charsAdded = checked((byte)(charsAdded | 1));
				}
				else
				{
					charsAdded = checked((byte)(charsAdded | 0));
				}


				rmaValidationCode = rmaValidationCode + string.Format("{0:X1}", charsAdded);
			}
			else
			{
				// Nonzero flags come back as an int, so callers must check the type of the
				// returned object before treating it as a code.
				return (int)errorcodes;
			}

			return rmaValidationCode;
		}

		public RmaValidationCode()
		{
			rmaValidationCode = "        ";
		}
	}
}
