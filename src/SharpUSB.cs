using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using ASCOM.SeltaVik;
using System.Timers;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace ASCOM.SeltaVik
{
  /// <summary>
  /// Finds the focuser controller among HID devices by vendor and product ID and talks to it
  /// through three handles: hidHandle, opened without access for attribute queries, readHandle for
  /// input reports and writeHandle for output reports.
  /// </summary>
  public class SharpUSB
  {
    private const uint GENERIC_READ = 0x80000000;
    private const uint GENERIC_WRITE = 0x40000000;
    /// <summary>
    /// Share-read (1) combined with share-write (2), so opening here does not lock other openers
    /// out of the device.
    /// </summary>
    private const int FILE_SHARE_READ_WRITE = 3;
    private const int OPEN_EXISTING = 3;

    private DeviceManagement MyDeviceManagement = new DeviceManagement();
    private Hid MyHid = new Hid();

    private delegate void ReadInputReportDelegate(Microsoft.Win32.SafeHandles.SafeFileHandle hidHandle, Microsoft.Win32.SafeHandles.SafeFileHandle readHandle, Microsoft.Win32.SafeHandles.SafeFileHandle writeHandle, ref bool myDeviceDetected, ref byte[] readBuffer, ref bool success);

    private IntPtr deviceNotificationHandle;
    private bool exclusiveAccess;
    private SafeFileHandle hidHandle;
    private string hidUsage;
    private bool myDeviceDetected;
    private string myDevicePathName;
    private SafeFileHandle readHandle;
    private SafeFileHandle writeHandle;
    /// <summary>
    /// Static, so all instances share one timer; each successful FindTheHid replaces it with a new
    /// one.
    /// </summary>
    private static System.Timers.Timer tmrReadTimeout;  // 5 seconds timeout during reading
    
    /// <summary>
    /// Uses a series of API calls to locate a HID-class device by its Vendor ID and Product ID.
    /// </summary>
    /// <returns>
    /// True if the device is detected, False if not detected.
    /// </returns>
    public bool FindTheHid()
    {
      bool deviceFound;
      // At most 128 HID device paths are examined.
      String[] devicePathName = new String[128];
      Guid hidGuid = Guid.Empty;
      int memberIndex = 0;
      int productID = 0x7001;
      int vendorID = 0x915;
      bool openSuccess = false;

      try
      {
        myDeviceDetected = false;
        Hid.HidD_GetHidGuid(ref hidGuid);
        deviceFound = MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName);

        if (deviceFound == true)
        {
          do
          {
            //  Open a handle to the device without requesting Read or Write access.

            hidHandle = FileIO.CreateFile(devicePathName[memberIndex], 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, 0);
            if (!(hidHandle.IsInvalid))
            {
              // Size must be set before HidD_GetAttributes fills the structure.
              MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);
              MyHid.SetNumberOfInputBuffers(hidHandle, 10);  // Set the size of the Input buffer 

              //  Retrieves a device's vendor ID, product ID, and version number.

              openSuccess = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);
              if (openSuccess == true)
              {
                if ((MyHid.DeviceAttributes.VendorID == vendorID) && (MyHid.DeviceAttributes.ProductID == productID))
                {
                  myDeviceDetected = true;
                  myDevicePathName = devicePathName[memberIndex];
                }
                else  // The device didn't have desired VendorID and ProductID.
                {
                  myDeviceDetected = false;
                  // Closing non-matching handles leaves hidHandle open only on the device that
                  // matched.
                  hidHandle.Close();
                }
              }
              else   // There was a problem in retrieving the information.
              {
                myDeviceDetected = false;
                hidHandle.Close();
              }
            }
            memberIndex = memberIndex + 1;
          }
          while (!((myDeviceDetected || (memberIndex == devicePathName.Length))));
        }

        if (myDeviceDetected == true)
        {
          // Created stopped; it runs only while a synchronous read in ExInputReports is pending,
          // with 5000 ms as the limit.
          tmrReadTimeout = new System.Timers.Timer(5000);   // 5 seconds
          tmrReadTimeout.Elapsed += new System.Timers.ElapsedEventHandler(this.OnReadTimeout);
          tmrReadTimeout.Stop();

          // Get the device's capabilities.
          MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
          
          //  Get the Usage and Usage Page for the device.
          if (openSuccess == true)
          {
            hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

            //  Get a handle for reading Input reports, closing the one of an earlier search.

            if (readHandle != null) readHandle.Close();
            readHandle = FileIO.CreateFile(myDevicePathName, GENERIC_READ, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, 0);

            if ((readHandle.IsInvalid))
            {
              exclusiveAccess = true;
            }
            else
            {
              //  Get a handle for writing Output reports.
              if (writeHandle != null) writeHandle.Close();
              writeHandle = FileIO.CreateFile(myDevicePathName, GENERIC_WRITE, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, 0);
              // Discards input reports queued before this connection, so the first read returns a
              // fresh one.
              MyHid.FlushQueue(readHandle);
            }
          }
        }
     
        return myDeviceDetected;
      }

      catch 
      {
        throw;
      }
    }



    /// <summary>
    /// Close open handles and search for the device again.
    /// </summary>
    private void CloseCommunications()
    {
      if ((hidHandle != null))
      {
        if (!(hidHandle.IsInvalid))
        {
          hidHandle.Close();

          MyHid.FlushQueue(readHandle);

          tmrReadTimeout.Stop();
        
          // The connection is marked down before the new search, so callers see it as lost while
          // the device is sought again.
          Focuser.usb_Connected = false;
          FindTheHid();
        }
      }
      myDeviceDetected = false;
    }
    /// <summary>
    /// Elapsed runs on a thread-pool thread when a read has not returned within 5 s, while that
    /// read may still be blocked.
    /// </summary>
    private void OnReadTimeout(Object source, ElapsedEventArgs e)
    {
      CloseCommunications();
      tmrReadTimeout.Stop();
    }

    /// <summary>
    /// Sets an output report.  Sends the report via an interrupt out transfer. 
    /// </summary>
    public void ExchangeOutputReports(byte status, int direction, int offset)
    {
      Byte[] outputReportBuffer = null;
      bool success = false;

      try
      {
        if (!((readHandle.IsInvalid) || (writeHandle.IsInvalid)))
        {
          if (MyHid.Capabilities.OutputReportByteLength > 0)
          {
            outputReportBuffer = new Byte[MyHid.Capabilities.OutputReportByteLength];
            // Layout: byte 0 is report ID 0, byte 1 status, byte 2 direction, and bytes 3 to 5 the
            // offset with the least significant byte first. The report must be at least 6 bytes
            // long. Offset 70000 (0x011170) goes out as 0x70, 0x11, 0x01; bits above 24 are
            // dropped, and -1 is sent as 0xFF 0xFF 0xFF.
            outputReportBuffer[0] = 0;      // The first byte is the report ID

            outputReportBuffer[1] = status;      // Status
            // Only the low 8 bits of direction are sent.
            outputReportBuffer[2] = (byte)direction;      // direction
            outputReportBuffer[3] = (byte)(offset & 0xff);      // offset
            outputReportBuffer[4] = (byte)((offset >> 8) & 0xff);      // offset 
            outputReportBuffer[5] = (byte)((offset >> 16) & 0xff);      // offset

            Hid.OutputReportViaInterruptTransfer Writer = new Hid.OutputReportViaInterruptTransfer();
            success = Writer.Write(outputReportBuffer, writeHandle);
            // A failed write drops the connection and starts a new search; the caller is not told
            // either way.
            if (success == false)
            {
              CloseCommunications();
            }
          }
        }
      }
      catch
      {
        throw;
      }
    }
    /// <summary>
    /// Synchronous read of one input report. The caller's buffer is replaced by a new array sized
    /// to the input report length. Returns true only when a report was read; it returns false on an
    /// invalid handle, a zero input length or a failed read.
    /// </summary>
    public Boolean ExInputReports(ref Byte[] inputReportBuffer)
    {
      bool success = false;
      
      try
      {
        if (!((readHandle.IsInvalid) || (writeHandle.IsInvalid)))
        {
          if (MyHid.Capabilities.InputReportByteLength > 0)
          {
            inputReportBuffer = new Byte[MyHid.Capabilities.InputReportByteLength];

            tmrReadTimeout.Start();   // enable 5 second timeout
            Hid.InputReportViaInterruptTransfer Reader = new Hid.InputReportViaInterruptTransfer();
            Reader.Read(hidHandle, readHandle, writeHandle, ref myDeviceDetected, ref inputReportBuffer, ref success);

            tmrReadTimeout.Stop();  // disable timeout on exit, will re-enable when next call enters function
            
            if (success == false)
            {
              CloseCommunications();
            }
            return success;
          }

          return false;
        }

        return false;
      }
      catch
      {
        throw;
      }
    }
    /// <summary>
    /// Reads an input report via an interrupt in transfer. 
    /// Uses a delegate to call a function to read the report.
    /// </summary>
    public void ExchangeInputReports()
    {
      Byte[] inputReportBuffer = null;
      bool success = false;

      try
      {
        if (!((readHandle.IsInvalid) || (writeHandle.IsInvalid)))
        {
          if (MyHid.Capabilities.InputReportByteLength > 0)
          {
            inputReportBuffer = new Byte[MyHid.Capabilities.InputReportByteLength];
            Hid.InputReportViaInterruptTransfer Reader = new Hid.InputReportViaInterruptTransfer();
            ReadInputReportDelegate readInReport = new ReadInputReportDelegate(Reader.Read);
            // The delegate travels as the async state so that GetInputReportData can call
            // EndInvoke on it; an exception while starting the read reaches the caller.
            readInReport.BeginInvoke(hidHandle, readHandle, writeHandle, ref myDeviceDetected, ref inputReportBuffer, ref success, new AsyncCallback(GetInputReportData), readInReport);
          }
        }
      }
      catch
      {
        throw;
      }
    }
    private void frmMain_Closed(System.Object eventSender, System.EventArgs eventArgs)
    {
      try
      {
        Shutdown();
      }

      catch
      {
        throw;
      }

    }
    /// <summary>
    /// Complete the read operation and retrieve the report data.
    /// </summary>
    /// <param name="ar">
    /// The IASyncResult interface of the calling object.
    /// </param>
    private void GetInputReportData(IAsyncResult ar)
    {
      Byte[] readBuffer = null;
      bool success = false;
      StreamWriter dbgLog;

      try
      {
        ReadInputReportDelegate readIReport = (ReadInputReportDelegate)ar.AsyncState;
        readIReport.EndInvoke(ref myDeviceDetected, ref readBuffer, ref success, ar);

        if (ar.IsCompleted == true)
        {
          if (success == true)
          {
            // Appends the first four bytes of each successful report to the file, one number per
            // line; the report must hold at least four bytes.
            dbgLog = new StreamWriter(@"c:\debug_test.txt", true);
            dbgLog.WriteLine(readBuffer[0]);
            dbgLog.WriteLine(readBuffer[1]);
            dbgLog.WriteLine(readBuffer[2]);
            dbgLog.WriteLine(readBuffer[3]);
            dbgLog.Close();
          }
        }
      }
      // The callback runs on a pool thread with no caller to hand an error to, and an exception
      // thrown from it would end the process.
      catch
      {
      }
    }

    public void Shutdown()
    {
      // Conduct any required shutdown tasks.

      try
      {
        // Each handle is closed only if it was created and is still valid, so this can run after a
        // partial or failed open.
        if ((hidHandle != null))
        {
          if ((!(hidHandle.IsInvalid)))
          {
            hidHandle.Close();
          }
        }

        if ((readHandle != null))
        {
          if ((!(readHandle.IsInvalid)))
          {
            readHandle.Close();
          }
        }

        if ((writeHandle != null))
        {
          if ((!(writeHandle.IsInvalid)))
          {
            writeHandle.Close();
          }
        }

        MyDeviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);
      }

      catch
      {
        throw;
      }
    }

    ~SharpUSB()
    {
    }
    /// <summary>
    /// Builds an exception message.
    /// </summary>
    /// <param name="moduleName"></param>
    /// <param name="e"></param>
    static internal void DisplayException(string moduleName, Exception e)
    {
      string message;

      // Create an error message.

      message = "Exception: " + e.Message + "\r\n" + "Module: " + moduleName + "\r\n" + "Method: " + e.TargetSite.Name;
    }
  }
}
