/*
 * Keeps a pool of console engine processes in twenty slots, each slot holding a SpawnApp handle
 * and an in-use flag. GetAvailableLink starts or restarts engines on demand and hands out the
 * first free slot. Callers reach that engine through GetRealSpawnCLRRef, and FreeLink disposes the
 * engine and frees the slot. The same instance field i is the loop counter for both Delete and
 * GetAvailableLink.
 */
using System;
using DrasaRio;
using SpawnCLR;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Threading;

namespace DrasaRio
{

	public class StxLinkManager
	{
		private const int NumberOfLinks = 20;
		/// <summary>
		/// Both arrays have 21 entries, indices 0 to 20. GetAvailableLink uses only indices 0 to
		/// 19, while Delete also clears index 20.
		/// </summary>
		private object[] LinkHandle;
		private bool[] inUse;
		private int i;

		public void StartLink(int i)
		{

			LinkHandle[i] = null;
			LinkHandle[i] = new SpawnApp();
			string cmd = PubDeclarations.stxEngDirectory + "\\Dalvetia\\stxcon.exe -i -b 4096 -tb 1 -legacyconsole /v 2 /s 512";
			object[] args = new object[] { cmd, PubDeclarations.stxEngDirectory };
			bool[] copyBack = new bool[] { true, true };
			// Launch receives the command line and the working directory; the copied-back second
			// argument can overwrite PubDeclarations.stxEngDirectory for later launches.
			NewLateBinding.LateCall(LinkHandle[i], null, "Launch", args, null, null, copyBack, true);
			if (copyBack[1])
			{
				PubDeclarations.stxEngDirectory = (string)Conversions.ChangeType(args[1], typeof(string));
			}
			// A newly started slot is marked free, so GetAvailableLink can claim it right after
			// starting it.
			inUse[i] = false;
		
		}



		public StxLinkManager()
		{
			this.LinkHandle = new object[21];
			this.inUse = new bool[21];
			this.Delete();
		}

		/// <summary>
		/// Returns a boxed slot index, or -1 when all 20 slots are taken. The first pass restarts
		/// missing engines and free engines that report IsValid false.
		/// </summary>
		public object GetAvailableLink()
		{
			// On the first pass, empty slots are started, and free slots whose engine reports
			// IsValid false are replaced before the free check.
			this.i = 0;
			do
			{
				if (this.LinkHandle[this.i] == null)
				{
					this.StartLink(this.i);
				}
				else if (this.inUse[this.i] == false && Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(this.LinkHandle[this.i], null, "IsValid", new object[0], null, null, null), false, false))
				{
					this.StartLink(this.i);
				}

				if (this.inUse[this.i] == false)
				{
					this.inUse[this.i] = true;
					return this.i;
				}
				this.i = checked(this.i + 1);
			}
			while (this.i <= 19);
			// The second pass runs after a 2 ms pause, without the IsValid check. It can only find
			// a slot that was freed after the first pass, because the first pass already returned
			// any slot that was free then.
			Thread.Sleep(2);
			this.i = 0;
			do
			{
				if (this.LinkHandle[this.i] == null)
				{
					this.StartLink(this.i);
				}
				if (this.inUse[this.i] == false)
				{
					this.inUse[this.i] = true;
					return this.i;
				}
				this.i = checked(this.i + 1);
			}
			while (this.i <= 19);
			return -1;
		}
		public void FreeLink(ref int linkNumber)
		{
			object spawnCLR_Ref;
			try
			{
				if (linkNumber >= 0)
				{
					spawnCLR_Ref = this.LinkHandle[linkNumber];
					// The slot is cleared before Dispose, so the next GetAvailableLink starts a
					// fresh engine there. Negative numbers, such as -1 from a failed request, are
					// ignored.
					this.LinkHandle[linkNumber] = null;
					this.inUse[linkNumber] = false;
					if ((spawnCLR_Ref != null))
					{
						NewLateBinding.LateCall(spawnCLR_Ref, null, "Dispose", new object[0], null, null, null, true);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception tmpException = ex;
				Interaction.MsgBox(tmpException.Message.ToString(), MsgBoxStyle.Critical, "Critical Error");
				ProjectData.ClearProjectError();
			}
		}


		/// <summary>
		/// Drops all 21 handles without calling Dispose and leaves the inUse flags as they are.
		/// </summary>
		public void Delete()
		{
			this.i = 0;
			do
			{
				this.LinkHandle[this.i] = null;
				this.i = checked(this.i + 1);
			}
			while (this.i <= NumberOfLinks);
		}


		public void GetRealSpawnCLRRef(int linkNumber, ref object stxConLink)
		{
			// Negative link numbers and empty slots both give null.
			if (linkNumber < 0)
			{
				stxConLink = null;
			}
			else if (this.LinkHandle[linkNumber] == null)
			{
				stxConLink = null;
			}
			else
			{
				stxConLink = this.LinkHandle[linkNumber];
			}

		}

		public object Get_Next_Line(int linkNumber, ref string NoData, ref string Invalid)
		{
			string tempNext;
			object spawnObj = null;

			tempNext = Invalid;
			// The engine is looked up through the shared PubDeclarations.myLinks, not through this
			// instance.
			PubDeclarations.myLinks.GetRealSpawnCLRRef(linkNumber, ref spawnObj);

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
