using System;
using VirtualController;
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	/// <summary>
	/// The configuration domains.
	/// </summary>
	public enum CfgDomainType
	{
		/// <summary>The I/O configuration, domain EIO</summary>
		EIOCfg,

		/// <summary>The man-machine communication configuration, domain MMC</summary>
		MMCCfg
	}

	/// <summary>
	/// A configuration domain.
	/// </summary>
	public class CfgDomainInfo
	{
		private CfgDomainType _type;

		/// <summary>The domain</summary>
		public CfgDomainType Type
		{
			get { return _type; }
		}

		internal CfgDomainInfo(CfgDomainType type)
		{
			_type = type;
		}
	}

	/// <summary>
	/// A configuration type.
	/// </summary>
	public class CfgTypeInfo
	{
		private CfgDomainInfo _domainInfo;

		/// <summary>The domain of the type</summary>
		public CfgDomainInfo DomainInfo
		{
			get { return _domainInfo; }
		}

		internal CfgTypeInfo(CfgDomainInfo domainInfo)
		{
			_domainInfo = domainInfo;
		}
	}

	/// <summary>
	/// A configuration instance, at {controller}/CONFIG/{domain}/{type}/{name}.
	/// </summary>
	public class CfgInstanceInfo
	{
		private string _url;
		private CfgTypeInfo _typeInfo;

		/// <summary>The URL of the instance</summary>
		public string Url
		{
			get { return _url; }
		}

		/// <summary>The type of the instance</summary>
		public CfgTypeInfo TypeInfo
		{
			get { return _typeInfo; }
		}

		/// <summary>
		/// Creates an empty instance info.
		/// </summary>
		public CfgInstanceInfo()
		{
		}

		/// <summary>
		/// Creates the info of the instance at a URL.
		/// </summary>
		public static CfgInstanceInfo CreateFromUrl(string url)
		{
			string[] parts = url.Substring(url.IndexOf("/CONFIG/") + "/CONFIG/".Length).Split('/');
			CfgDomainType domain;
			switch (parts[0])
			{
				case "EIO":
					domain = CfgDomainType.EIOCfg;
					break;

				case "MMC":
					domain = CfgDomainType.MMCCfg;
					break;

				default:
					throw new ArgumentException(string.Format("'{0}' is not a configuration instance of a known domain", url), "url");
			}
			CfgInstanceInfo info = new CfgInstanceInfo();
			info._url = url;
			info._typeInfo = new CfgTypeInfo(new CfgDomainInfo(domain));
			return info;
		}

		/// <summary>
		/// Creates the info of the instance that the object browser listed.
		/// </summary>
		public static CfgInstanceInfo CreateFromRobObjectInfo(RobObjectInfo info)
		{
			return CreateFromUrl(info.Url);
		}
	}

	/// <summary>
	/// Reads and writes the controller's configuration, at
	/// {controller}/CONFIG/{domain}/{type}/{instance}/{attribute}.
	/// </summary>
	internal class Cfg : IDisposable
	{
		/// <summary>
		/// Reads an attribute of an instance; a negative return code is thrown.
		/// </summary>
		internal void ReadData(string path, out string value)
		{
			CmdServer.Check(Controller.ReadCfg(path, out value));
		}

		/// <summary>
		/// Writes an attribute of an instance; a negative return code is thrown.
		/// </summary>
		internal void WriteData(string path, string value)
		{
			CmdServer.Check(Controller.WriteCfg(path, value));
		}

		/// <summary>
		/// Creates an instance of the type at typeUrl; a negative return code is thrown.
		/// </summary>
		internal void CreateInstance(string typeUrl, out string instanceUrl)
		{
			CmdServer.Check(Controller.CreateCfgInstance(typeUrl, out instanceUrl));
		}

		/// <summary>
		/// Deletes the instance at url; a negative return code is thrown.
		/// </summary>
		internal void DeleteInstance(string url)
		{
			CmdServer.Check(Controller.DeleteCfgInstance(url));
		}

		/// <summary>
		/// The helper holds nothing of the controller's between calls.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
