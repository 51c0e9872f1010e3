using System;
using DRAVEVIO.Robotics;
using VirtualController;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// Return codes of the controller's servers.
	/// </summary>
	internal static class RetCode
	{
		/// <summary>
		/// The call succeeded; a negative code is an error.
		/// </summary>
		public const int E_OK = 0;
	}

	/// <summary>
	/// Sends commands to the objects on the controller.
	/// </summary>
	internal class CmdServer : IDisposable
	{
		private CmdServer()
		{
		}

		/// <summary>
		/// Creates a command server client.
		/// </summary>
		internal static CmdServer CreateCmdServer()
		{
			return new CmdServer();
		}

		/// <summary>
		/// Sends a GET command to the object at url.
		/// </summary>
		/// <returns>The controller's return code; a negative one is thrown</returns>
		internal int Get(string url, string command, string options, out string result)
		{
			return Check(Controller.Get(url, command, options, out result));
		}

		/// <summary>
		/// Sends a SET command to the object at url.
		/// </summary>
		/// <returns>The controller's return code; a negative one is thrown</returns>
		internal int Set(string url, string command, string options)
		{
			string result;
			return Set(url, command, options, out result);
		}

		/// <summary>
		/// Sends a SET command to the object at url and gets its result.
		/// </summary>
		/// <returns>The controller's return code; a negative one is thrown</returns>
		internal int Set(string url, string command, string options, out string result)
		{
			return Check(Controller.Set(url, command, options, out result));
		}

		/// <summary>
		/// Throws a negative return code with the controller's text for it.
		/// </summary>
		internal static int Check(int code)
		{
			if (code < RetCode.E_OK)
				throw new GeneralException(Controller.LastError, code, null);
			return code;
		}

		/// <summary>
		/// The client holds nothing of the controller's between calls.
		/// </summary>
		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Signature for the items a CmdServerEnumParser finds: the parse state and the item's fields.
	/// </summary>
	internal delegate void ItemCallback(object state, params object[] properties);

	/// <summary>
	/// Splits the body of an enumeration reply into items and their fields.
	/// </summary>
	internal class CmdServerEnumParser
	{
		/// <summary>
		/// Called once per item found.
		/// </summary>
		public ItemCallback ItemFound;

		private int _fieldsPerItem;
		private char _fieldSeparator;
		private char _itemSeparator;

		/// <summary>
		/// Creates a parser for items of fieldsPerItem fields.
		/// </summary>
		/// <param name="fieldsPerItem">The fields of an item; the last one keeps any further separators</param>
		/// <param name="fieldSeparator">The separator between the fields of an item</param>
		/// <param name="itemSeparator">The separator before each item</param>
		public CmdServerEnumParser(int fieldsPerItem, char fieldSeparator, char itemSeparator)
		{
			_fieldsPerItem = fieldsPerItem;
			_fieldSeparator = fieldSeparator;
			_itemSeparator = itemSeparator;
		}

		/// <summary>
		/// Calls ItemFound for each item of the body.
		/// </summary>
		/// <param name="body">The items, each led by the item separator</param>
		/// <param name="state">Handed to ItemFound</param>
		/// <param name="count">The number of items found</param>
		public void Parse(string body, object state, out int count)
		{
			count = 0;
			foreach (string item in body.Split(_itemSeparator))
			{
				if (item.Length == 0)
					continue;
				string[] fields = item.Split(new char[] { _fieldSeparator }, _fieldsPerItem);
				if (ItemFound != null)
					ItemFound(state, fields);
				count++;
			}
		}
	}

	/// <summary>
	/// Lists the objects under a URL on the controller.
	/// </summary>
	internal class ObjectBrowser : IDisposable
	{
		/// <summary>
		/// Gets the objects under url; a negative return code is thrown.
		/// </summary>
		internal void GetChildren(string url, out RobObjectInfo[] children)
		{
			string[] names;
			CmdServer.Check(Controller.GetChildren(url, out names));
			children = new RobObjectInfo[names.Length];
			for (int i = 0; i < names.Length; i++)
				children[i] = new RobObjectInfo(url, names[i]);
		}

		/// <summary>
		/// The browser holds nothing of the controller's between calls.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
