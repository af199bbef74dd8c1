using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace ASCOM.SeltaVik.Tests
{
    /// <summary>
    /// Each test starts from a cleared profile key and a new folder for the controller stand-in, which
    /// SELTAVIK_DEVICE names; a driver linked by the test is unlinked at its end.
    /// </summary>
    public abstract class DriverTest : IDisposable
    {
        protected readonly string Device = Path.Combine(Path.GetTempPath(), "seltavik-" + Guid.NewGuid().ToString("N"));
        protected Focuser focuser;

        protected DriverTest()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ASCOM\Focuser Drivers\ASCOM.SeltaVik.Focuser", false);
            Directory.CreateDirectory(Device);
            Environment.SetEnvironmentVariable("SELTAVIK_DEVICE", Device);
        }

        /// <summary>A new Focuser, linked; the controller has received its settings when Link returns.</summary>
        protected Focuser Linked()
        {
            focuser = new Focuser();
            focuser.Link = true;
            Assert.Contains(Reports(), r => r.StartsWith("00 30"));
            return focuser;
        }

        protected string[] Reports()
        {
            string path = Path.Combine(Device, "reports");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        protected string LastMove()
        {
            return Reports().Last(r => r.StartsWith("00 00"));
        }

        protected void Write(string file, string text)
        {
            File.WriteAllText(Path.Combine(Device, file), text);
        }

        protected static void WaitFor(Func<bool> condition, double seconds = 5)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > deadline) throw new TimeoutException("condition not met in " + seconds + " s");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (focuser != null && focuser.Link)
            {
                WaitFor(() => !focuser.IsMoving, 30);
                focuser.Link = false;
                // Lets a tick already under way at the unlink finish.
                Thread.Sleep(1500);
            }
            Environment.SetEnvironmentVariable("SELTAVIK_DEVICE", null);
            Directory.Delete(Device, true);
        }
    }
}
