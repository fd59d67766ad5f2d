/*
 * Handles the polling calls that scanner devices make over SOAP. Each device call passes its ID,
 * activation key and connection properties, which ScannerManager.Instance.GetScanner resolves to a
 * Scanner model. The method then applies the call's effect (an ack, a MAC address, reports, state)
 * and returns AreCommandsWaiting, so the device can tell from any reply whether to fetch commands.
 * An unresolved scanner or a caught exception gives -1, or null for reference results; exceptions
 * are logged through LogDebug. The service also reports the server's UTC time and time zone, and
 * has empty stub methods whose parameters add command, report and enum types to the generated
 * WSDL.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;
using System.Data;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Web;

[WebService(Namespace = "http://localhost/ScannerWebService")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ScannerService : WebService
{

	public ScannerService()
	{
	}

	/// <summary>
	/// Works as a heartbeat: it only resolves the scanner and returns the AreCommandsWaiting value,
	/// or -1 when the scanner is not found or the lookup throws.
	/// </summary>
	[WebMethod]
	public Int32 KeepAlive(Int16 scannerID, Guid activationKey, ScannerProperties connectType)
	{
		try
		{
			// The Guid is passed to the lookup as text in its default hyphenated form.
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				return s.AreCommandsWaiting();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}
		
		return -1;
	}

	/// <summary>
	/// Returns null both for an unknown scanner and after an exception, so the caller cannot tell
	/// these cases from the result.
	/// </summary>
	[WebMethod]
	public List<ScannerCommand> GetWaitingCommands(Int16 scannerID, Guid activationKey, ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				return s.GetWaitingCommands();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}

		return null;
	}

	[WebMethod]
	public Int32 CommandAck(Int16 scannerID, Guid activationKey, String commandID,Status status , ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				// The ack is applied before AreCommandsWaiting is read, so the returned value
				// already reflects the acknowledged command.
				s.CommandAck(commandID,status);
				return s.AreCommandsWaiting();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}

		return -1;
	}

	[WebMethod]
	public Int32 ResendCommands(Int16 scannerID, Guid activationKey, ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				// ResendCommands runs before AreCommandsWaiting is read, so the returned value
				// comes after the resend.
				s.ResendCommands();
				return s.AreCommandsWaiting();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}

		return -1;
	}

	[WebMethod]
	public Int32 SendScannerMac(Int16 scannerID, Guid activationKey, String MAC, ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				s.SetMac(MAC);
				return s.AreCommandsWaiting();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}

		return -1;
	}

	[WebMethod]
	public Int32 ScannerReport(Int16 scannerID, Guid activationKey,ScannerReport report,ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				// Each report type carries its own Execute logic against the scanner; the concrete
				// types clients may send are the ones listed in ScannerReportStub.
				report.Execute(s);
				return s.AreCommandsWaiting();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}

		return -1;
	}

	[WebMethod]
	public Int32 MultiScannerReport(Int16 scannerID, Guid activationKey, List<ScannerReport> reports, ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				// Reports run in list order; if one throws, the reports after it are skipped,
				// earlier ones stay applied, and the method returns -1.
				foreach (ScannerReport report in reports)
					report.Execute(s);
				
				return s.AreCommandsWaiting();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}

		return -1;
	}

	[WebMethod]
	public Int32 UpdateScannerState(Int16 scannerID, Guid activationKey, ScannerState state, Int32 fwversion, Int32 hwversion, Int32 swversion , Int32 remainingTime, ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				// The IP is taken from the current HTTP request's sender address, not from the
				// scanner's own parameters.
				s.SetIP(HttpContext.Current.Request.UserHostAddress);
				// SetScannerParams receives hwversion before fwversion, which is not the order of
				// this method's parameters.
				s.SetScannerParams(state,hwversion, fwversion, swversion, remainingTime);
				return s.AreCommandsWaiting();
			}
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}	

		return -1;
	}

	[WebMethod]
	public DateTime GetServerTime()
	{
		// Converts local server time to UTC, so clients get a zone-independent timestamp.
		return DateTime.Now.ToUniversalTime();
	}

	[WebMethod]
	[SecurityPermission(SecurityAction.Demand)] 
	public webTIME_ZONE_INFORMATION GetServerZone()
	{
		// The 1024-byte unmanaged buffer is larger than webTIME_ZONE_INFORMATION, so the native
		// call has room to write the whole structure.
		IntPtr zoneInfoPtr = Marshal.AllocCoTaskMem(1024);

		GetTimeZoneInformation(zoneInfoPtr);

		// PtrToStructure copies the fields, including both name strings, into a managed value, so
		// nothing returned points into the buffer.
		webTIME_ZONE_INFORMATION zoneInfo = (webTIME_ZONE_INFORMATION)Marshal.PtrToStructure(zoneInfoPtr, typeof(webTIME_ZONE_INFORMATION));

		// Freed only after the copy, because the returned struct no longer needs the unmanaged
		// memory.
		Marshal.FreeCoTaskMem(zoneInfoPtr);

		return zoneInfo;
	}

	/// <summary>
	/// Mirrors the Win32 SYSTEMTIME layout: eight consecutive 16-bit fields.
	/// </summary>
	public struct webSYSTEMTIME
	{
		public UInt16 wYear;
		public UInt16 wMonth;
		public UInt16 wDayOfWeek;
		public UInt16 wDay;
		public UInt16 wHour;
		public UInt16 wMinute;
		public UInt16 wSecond;
		public UInt16 wMilliseconds;
	}

	/// <summary>
	/// Mirrors Win32 TIME_ZONE_INFORMATION; with the Unicode charset, each 32-character ByValTStr
	/// name takes 64 bytes inline, so the field offsets match the native struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct webTIME_ZONE_INFORMATION
	{
		public Int32 Bias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string StandardName;
		public webSYSTEMTIME StandardDate;
		public Int32 StandardBias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string DaylightName;
		public webSYSTEMTIME DaylightDate;
		public Int32 DaylightBias;
	}

	[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
	static extern bool GetTimeZoneInformation(IntPtr lpTimeZoneInformation);

	//not used, only for building wsdl
	[WebMethod]
	public void CommandsStub(
	ScannerPortAttachCommand cmd1,
	ScannerPortActivateCommand cmd2,
	PanelLedCommand cmd3,
	PoeModeCommand cmd4,
	PanelScanCommand cmd5,
	MovePanelCommand cmd6,
	DesignPatchCordCommand cmd7,
	PatchCordWorkOrderCommand cmd8,
	RemovePatchCordWorkOrderCommand cmd9,
	PatchCordScanCommand cmd10,
	SetPortLedCommand cmd12,
	EnableOutletCommand cmd13,
	ScannerPortScanCommand cmd14,
	EnablePatchcordCommand cmd15,
	EnablePortCommand cmd16,
	GetScannerConnectTypeCommand cmd17,
	PortPoeModeCommand cmd18,
	SetScannerStateCommand cmd19,
	RescanOutletCommand cmd20,
	SetScannerPortLedCommand cmd21,
	RescanScannerPatchCordsCommand cmd22,
	RescanPanelPatchCordsCommand cmd23
	)
	{

	}

	//not used, only for building wsdl
	[WebMethod]
	public void ScannerReportStub(
	ScannerPortReport report1,
	PatchcordReport report2,
	OutletReport report3,
	LedStateReport report4,
	PortConnectionReport report5,
	ScannerConnectTypeReport report7,
	LedScannerPortReport report8
	)
	{

	}

	//not used, only for building wsdl
	[WebMethod]
	public void TypesStub(
	PanelHWType type1,
	OutletStatus type2,
	ConnectType type3,
	PanelVersion type4
	)
	{

	}
	/// <summary>
	/// This method takes scannerID as int, while the other device methods take Int16.
	/// </summary>
	[WebMethod]
	public DataSet ResetScannerFromServer(int scannerID, Guid activationKey, ServerLogic.ScannerProperties connectType)
	{
		try
		{
			ServerLogic.Models.Scanner s = ScannerManager.Instance.GetScanner(scannerID, activationKey.ToString(), connectType);
			if (s != null)
			{
				// Removes the scanner's pending set-state command, then builds a DataSet from its
				// EquipID through ScannerSync.GenerateDataSet.
				s.RemoveSetScannerStateCommand();
				return ServerLogic.ScannerSync.ScannerSync.GenerateDataSet(s.EquipID);
			}
		
		}
		catch (Exception ex)
		{
			LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
		}
		
		return null;
	}
	

}
