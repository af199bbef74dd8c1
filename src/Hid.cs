using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ASCOM.SeltaVik
{
  /// <summary>
  /// Windows HID API calls: the device's attributes and capabilities, its input queue, and the
  /// exchange of one report at a time.
  /// </summary>
  internal sealed class Hid
  {
    [StructLayout(LayoutKind.Sequential)]
    internal struct HIDD_ATTRIBUTES
    {
      internal int Size;
      internal ushort VendorID;
      internal ushort ProductID;
      internal ushort VersionNumber;
    }

    /// <summary>
    /// HIDP_CAPS is 64 bytes; only its first members are read here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    internal struct HIDP_CAPS
    {
      internal short Usage;
      internal short UsagePage;
      internal short InputReportByteLength;
      internal short OutputReportByteLength;
    }

    internal HIDD_ATTRIBUTES DeviceAttributes;
    internal HIDP_CAPS Capabilities;

    [DllImport("hid.dll", SetLastError = true)]
    internal static extern void HidD_GetHidGuid(ref Guid HidGuid);

    [DllImport("hid.dll", SetLastError = true)]
    internal static extern bool HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

    [DllImport("hid.dll", SetLastError = true)]
    private static extern bool HidD_SetNumInputBuffers(SafeFileHandle HidDeviceObject, int NumberBuffers);

    [DllImport("hid.dll", SetLastError = true)]
    private static extern bool HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);

    [DllImport("hid.dll", SetLastError = true)]
    private static extern int HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

    [DllImport("hid.dll", SetLastError = true)]
    private static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

    [DllImport("hid.dll", SetLastError = true)]
    private static extern bool HidD_FlushQueue(SafeFileHandle HidDeviceObject);

    internal bool SetNumberOfInputBuffers(SafeFileHandle hidHandle, int numberOfInputBuffers)
    {
      return HidD_SetNumInputBuffers(hidHandle, numberOfInputBuffers);
    }

    internal HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
    {
      IntPtr preparsedData = IntPtr.Zero;
      if (HidD_GetPreparsedData(hidHandle, ref preparsedData))
      {
        HidP_GetCaps(preparsedData, ref Capabilities);
        HidD_FreePreparsedData(preparsedData);
      }
      return Capabilities;
    }

    internal string GetHidUsage(HIDP_CAPS MyCapabilities)
    {
      return "Usage page 0x" + MyCapabilities.UsagePage.ToString("X4") + ", usage 0x" + MyCapabilities.Usage.ToString("X4");
    }

    internal bool FlushQueue(SafeFileHandle hidHandle)
    {
      return HidD_FlushQueue(hidHandle);
    }

    internal sealed class OutputReportViaInterruptTransfer
    {
      /// <summary>Writes one output report; true when all of it went out.</summary>
      internal bool Write(byte[] outputReportBuffer, SafeFileHandle writeHandle)
      {
        int numberOfBytesWritten = 0;
        return FileIO.WriteFile(writeHandle, outputReportBuffer, outputReportBuffer.Length, ref numberOfBytesWritten, IntPtr.Zero)
          && numberOfBytesWritten == outputReportBuffer.Length;
      }
    }

    internal sealed class InputReportViaInterruptTransfer
    {
      /// <summary>Reads one input report into inputReportBuffer; success tells whether a whole report came.</summary>
      internal void Read(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref bool myDeviceDetected, ref byte[] inputReportBuffer, ref bool success)
      {
        int numberOfBytesRead = 0;
        success = FileIO.ReadFile(readHandle, inputReportBuffer, inputReportBuffer.Length, ref numberOfBytesRead, IntPtr.Zero)
          && numberOfBytesRead == inputReportBuffer.Length;
      }
    }
  }
}
