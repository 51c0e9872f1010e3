using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Internal = DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
	/// <summary>
	/// Inherits from IOData: Unit-state data object.
	/// </summary>
	public class IOUnitData : IOData, IDisposable
	{
		/// <summary>
		/// Structured datatype of unit bytedata
		/// <PRE>
		/// <B>Mask:</B>			Mask of bit
		/// <B>Data:</B>			Value of mask
		/// </PRE>
		/// </summary>
		public struct UnitByteData
		{
			byte _mask;
			byte _data;

			/// <summary>
			/// Mask of bit
			/// </summary>
			public byte Mask
			{
				get { return _mask; }
			}

			/// <summary>
			/// Value of mask
			/// </summary>
			public byte Data
			{
				get { return _data; }
			}

			/// <summary>
			/// Constructor.
			/// </summary>
			public UnitByteData(byte mask, byte data)
			{
				_mask = mask;
				_data = data;
			}

		}

		/// <summary>
		/// Default contructor, internal-use only.
		/// </summary>
		/// <param name="unitInfo">The unit info</param>
		public IOUnitData(IODataInfo unitInfo) : base(unitInfo)
		{
			try
			{
				// What type?
				if (unitInfo.Type != IODataType.IOUnit)
				{
					string msg = string.Format("[Dcl.IOSystem] Error: Unable to Init an IOUnitData from IODataType '{0}'", unitInfo.Type.ToString());

					// Generate message
					DclConsole.WriteLine(msg);

					// Only IOUnit info is accepted; any other type is reported and raised as an
					// argument error.
					throw new ArgumentException(msg, "unitInfo");
				}
			}
			catch (Exception exc)
			{
				// Release the base's share, then generate exception
				Dispose();
				ExceptionHelp.GenerateException(this, "IOUnitData", exc);
			}

		}

		/// <summary>
		/// Item found event.
		/// </summary>
		private void ItemFound(object state, params object[] properties)
		{
			try
			{
				// The state is the ItemData built in ReadData; the two values are parsed as bytes,
				// so text outside 0-255 fails here.
				ItemData data = (ItemData) state;

				// Datafields: 0=mask, 1=data
				data.Masks.Add(byte.Parse(properties[0].ToString()));
				// Masks and Datas grow together, one entry each per item, which the index-based
				// pairing in the caller relies on.
				data.Datas.Add(byte.Parse(properties[1].ToString()));

			}
			catch (Exception exc)
			{
				// Generate exception
				ExceptionHelp.GenerateException(this, "ItemFound", exc);
			}
		}

		/// <summary>
		/// Reads the hardware input or ouput data
		/// </summary>
		/// <param name="input">Switch between Input or Output</param>
		/// <param name="datas">Return value for databytes</param>
		/// <param name="masks">Return value of masksbytes</param>
		/// <param name="mark">Position in RAPID robot</param>
		private void ReadData(bool input, ArrayList datas, ArrayList masks, int mark)
		{
			try
			{
				// Set attributes
				StringBuilder str = new StringBuilder();
				// The request carries the paging mark; the first call passes 0, and later calls
				// pass the mark the controller returned.
				str.Append("-mark ");
				str.Append(mark.ToString());
				str.Append(" -noelts -1 -cc 0 \t");

				// Get raw strings
				string strHeader, strResponse;
				if (input)
					IOData._cServer.Get(base.Url, "InputData", str.ToString(), out strResponse);
				else
					IOData._cServer.Get(base.Url, "OutputData", str.ToString(), out strResponse);
				
				// Find header
				string regexpString = "-noelts,all,mark,cc\\s*(?<noelts>\\d+)\\s*,\\s*(?<all>\\d+)\\s*,\\s*(?<mark>\\d+)\\s*,\\s*(?<cc>\\d+)";

				// Find index to end of dataline
				int endIndex = strResponse.IndexOf(';');
				if (endIndex > 0)
				{
					// Get first part of string
					strHeader = strResponse.Substring(0, endIndex);

					// Get regexp matches
					Match matcher = Regex.Match(strHeader, regexpString);

					// Get values
					int noElts = int.Parse(matcher.Groups["noelts"].Value);
					bool all = (matcher.Groups["all"].Value == "1") ? true : false;
					// Reuses the parameter to carry the mark the controller returned into the next
					// page request.
					mark = int.Parse(matcher.Groups["mark"].Value);

					// Get index to next string (cc)
					int ccIndex = matcher.Groups["cc"].Index;
					int ccLength = matcher.Groups["cc"].Length;

					// Get last part of string
					strResponse = strResponse.Substring(ccIndex + ccLength);

					// Two fields per item: mask and data
					int fieldsPerItem = 2;

					// Create parser info
					Internal.CmdServerEnumParser enumParser = new Internal.CmdServerEnumParser(fieldsPerItem, ';', '\t');
					enumParser.ItemFound = new Internal.ItemCallback(ItemFound);

					// Parse response.
					ItemData itemData = new ItemData();
					// The same lists are passed down every recursive call, so each page appends to
					// what earlier pages gave.
					itemData.Masks = masks;
					itemData.Datas = datas;
					int itemCnt;
					enumParser.Parse(strResponse, itemData, out itemCnt);

					// Continue read loop?
					if (!all)
						ReadData(input, datas, masks, mark);
				}
			}
			catch (GeneralException gexc)
			{
				// Handled?
				if ((gexc.HResult == -1073414146) || (gexc.HResult == -1073438207))
				{
					// Rethrow exception
					ExceptionHelp.ReThrowException(this, "ReadData", gexc);
				}
				else if (gexc.HResult == -1073445879)
				{
					// Handle exception
					ExceptionHelp.HandleException(this, "ReadData", gexc);
				}
				else
				{
					// Generate exception
					ExceptionHelp.GenerateException(this, "ReadData", gexc);
				}
			}
			catch (Exception exc)
			{
				// Generate exception
				ExceptionHelp.GenerateException(this, "ReadData", exc);
			}
		}

		/// <summary>
		/// Reads the hardware input or ouput data
		/// </summary>
		/// <param name="input">Switch between Input or Output</param>
		/// <param name="values">Return value for data</param>
		private void ReadData(bool input, out UnitByteData[] values)
		{
			// No values for exception...
			values = new UnitByteData[0];

			try
			{
				// Init
				ArrayList datas = new ArrayList();
				ArrayList masks = new ArrayList();
				
				// Read data
				ReadData(input, datas, masks, 0);

				// Save values in out variable
				values = new UnitByteData[datas.Count];
				// Pairs masks and datas by index; this relies on both lists being the same length.
				for (int iLoop = 0; iLoop < datas.Count; iLoop++)
				{
					// ArrayList holds boxed bytes, so unboxing to byte must match the type
					// ItemFound added.
					values[iLoop] = new UnitByteData((byte) masks[iLoop], (byte) datas[iLoop]);
				}
			}
			catch (GeneralException gexc)
			{
				// Rethrow exception
				ExceptionHelp.ReThrowException(this, "ReadData", gexc);
			}
			catch (Exception exc)
			{
				// Generate exception
				ExceptionHelp.GenerateException(this, "ReadData", exc);
			}
		}

		/// <summary>
		/// Unpack unit data from unit valuetype
		/// </summary>
		/// <param name="data">Bytedata</param>
		/// <returns>0 or 1 for each unit bit</returns>
		public int[] UnpackUnitByteData(UnitByteData data)
		{
			// Stays empty if unpacking fails, so callers get a zero-length array rather than null.
			int[] values = new int[0];

			try
			{
				// Init
				ArrayList unitData = new ArrayList();
				int mask = 1;
				int Loop = 1;
				// Walks bits from the lowest up; the mask after 128 is 256, which ends the loop,
				// so at most eight values come back.
				while (mask < 255)
				{
					// Stop loop if mask is exceeded
					if ((data.Mask & mask) <= 0)
						break;

					// Is this bit updated?
					if ((data.Data & mask) > 0)
					{
						unitData.Add(1);
					}
					else
					{
						unitData.Add(0);
					}
					// Update mask for next bit
					mask = (int)Math.Pow(2, Loop++);
				}

				// Read data
				values = new int[unitData.Count];
				for (int iLoop = 0; iLoop < unitData.Count; iLoop++)
				{
					values[iLoop] = (int) unitData[iLoop];
				}
			}
			catch (Exception exc)
			{
				// Generate exception
				ExceptionHelp.GenerateException(this, "UnpackUnitByteData", exc);
			}

			// Done...
			return values;
		}

		/// <summary>
		/// Read the hardware input data.
		/// </summary>
		/// <param name="values">An array of unit byte data for each input mask and data.</param>
		public void ReadInputData(out UnitByteData[] values)
		{
			
			// Pre-set so the out value is defined even when the read throws.
			values = new UnitByteData[0];

			try
			{
				// Read data
				ReadData(true, out values);
			}
			catch (GeneralException gexc)
			{
				// Rethrow exception
				ExceptionHelp.ReThrowException(this, "ReadData", gexc);
			}
			catch (Exception exc)
			{
				// Generate exception
				ExceptionHelp.GenerateException(this, "ReadInputData", exc);
			}
		}

		/// <summary>
		/// Read the hardware ouput data.
		/// </summary>
		/// <param name="values">An array of unit byte data for each output mask and data.</param>
		public void ReadOutputData(out UnitByteData[] values)
		{

			values = new UnitByteData[0];

			try
			{
				// Read data
				ReadData(false, out values);
			}
			catch (GeneralException gexc)
			{
				// Rethrow exception
				ExceptionHelp.ReThrowException(this, "ReadData", gexc);
			}
			catch (Exception exc)
			{
				// Generate exception
				ExceptionHelp.GenerateException(this, "ReadOutputData", exc);
			}
		}


		/// <summary>
		/// Carrier class for item data.
		/// </summary>
		private class ItemData : FPBase
		{
			/// <summary>
			/// Collection for datas
			/// </summary>
			internal ArrayList Datas;

			/// <summary>
			/// Collection for masks
			/// </summary>
			internal ArrayList Masks;

			/// <summary>
			/// ItemData constructor.
			/// </summary>
			public ItemData() : base() { }
		}

	}
}
