/*
 * Static helpers send text to, and read lines from, a console engine held in a StxLinkManager
 * slot. They reach the engine's Write and GetNextLine members by late binding through the shared
 * PubDeclarations.myLinks. A script runs when an <EOF> line is written after its lines.
 */
using PubDecl = DrasaRio.PubDeclarations;
using DrasaRio;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace DrasaRio
{
	internal static class StxLinkCommunication
	{
		public static object Link_Write(int linkNumber, ref string command)
		{
			object retObject;
			// Only the exact execute marker is logged, passed to DebugPrint and followed by a row
			// of asterisks under the label EXECUTE_SCRIPT.
			if (string.Compare(command, "<EOF>\r\n", false) == 0)
			{
				string time = "";
				UtilityFunctions.DebugPrint(ref time, ref command);
				time = "EXECUTE_SCRIPT";
				string x = "*************************************************************************************************************************";
				UtilityFunctions.DebugPrint(ref time, ref x);
			}

			object spawnObj = null;
			PubDeclarations.myLinks.GetRealSpawnCLRRef(linkNumber, ref spawnObj);
			// CRLF is appended to every command, so the execute marker goes out as "<EOF>"
			// followed by two CRLF pairs.
			retObject = NewLateBinding.LateGet(spawnObj, null, "Write", new object[] { command + "\r\n" }, null, null, null);

			return retObject;
		}

		public static object Link_Execute(int linkNumber)
		{
			object retObject;
			string executeString = "<EOF>\r\n";
			retObject = StxLinkCommunication.Link_Write(linkNumber, ref executeString);
            return retObject;
		}

		public static object Link_Write_With_Execute(int linkNumber, ref string command)
		{
			object retObject;
			// An empty command sends nothing, and only the execute marker is written.
			if (Operators.CompareString(command, "", false) != 0)
			{
				StxLinkCommunication.Link_Write(linkNumber, ref command);
			}

			retObject = StxLinkCommunication.Link_Execute(linkNumber);

			return retObject;
		}

		public static object Get_Next_Line(int linkNumber, ref string NoData, ref string Invalid)
		{
			string tempNext;
			object spawnObj = null;

			// When the slot holds no engine, the caller gets its own Invalid value back and both
			// ref strings stay unchanged.
			tempNext = Invalid;
			PubDecl.myLinks.GetRealSpawnCLRRef(linkNumber, ref spawnObj);

			if (spawnObj != null)
			{
				object[] args = new object[] { NoData, Invalid };
				bool[] copyBack = new bool[] { true, true };
				object retObject = NewLateBinding.LateGet(spawnObj, null, "GetNextLine", args, null, null, copyBack);
				if (copyBack[0])
				{
					NoData = (string)Conversions.ChangeType(args[0], typeof(string));
				}
				if (copyBack[1])
				{
					Invalid = (string)Conversions.ChangeType(args[1], typeof(string));
				}
				tempNext = Conversions.ToString(retObject);
			}
			return tempNext;

		}
	}
}
