using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ASCOM.SeltaVik.Tests
{
    public class ControllerTests : DriverTest
    {
        [Fact]
        public void LinkFindsTheControllerReadsItsFirmwareAndSendsTheSameSettingsAtEachLink()
        {
            DriverConfig.theUsb_led_sense = true;
            DriverConfig.theBacklash = 5;
            DriverConfig.theStepper_period = 2;
            Linked();
            Assert.True(focuser.Link);
            Assert.Equal("4.1", DriverConfig.thePicVersion);
            // LED 0xff; offset (5 << 8) + (int)(2 * 7.6) = 0x050f.
            Assert.Contains("00 30 ff 0f 05 00 00 00", Reports());

            focuser.Link = false;
            Assert.False(focuser.Link);
            focuser.Link = true;
            Assert.Equal(2, Reports().Count(r => r.StartsWith("00 30")));
            Assert.Equal(2, Reports().Count(r => r == "00 30 ff 0f 05 00 00 00"));
        }

        [Fact]
        public void LinkFailsAndReadsFalseWithNoControllerPluggedIn()
        {
            Environment.SetEnvironmentVariable("SELTAVIK_DEVICE", null);
            Focuser driver = new Focuser();
            Exception error = Assert.Throws<Exception>(() => driver.Link = true);
            Assert.Equal("Could not connect to SeltaVik USB device !", error.Message);
            Assert.False(driver.Link);
        }

        [Fact]
        public void MoveSendsTheStepsReportsTheTargetAndIsClampedAndReversedBySettings()
        {
            DriverConfig.theMaxStep = 26500;
            DriverConfig.MinPosition = 26000;
            Linked();
            focuser.Move(26300);
            Assert.Equal(26300, focuser.Position);
            Assert.Equal(26300, DriverConfig.theCurrentPosition);
            Assert.True(focuser.IsMoving);
            Assert.Equal("00 00 30 14 05 00 00 00", LastMove());
            WaitFor(() => !focuser.IsMoving);

            focuser.Move(99999);
            Assert.Equal(26500, focuser.Position);
            Assert.Equal("00 00 30 c8 00 00 00 00", LastMove());
            WaitFor(() => !focuser.IsMoving);

            focuser.Move(-5);
            Assert.Equal(26000, focuser.Position);
            Assert.Equal("00 00 20 f4 01 00 00 00", LastMove());
            WaitFor(() => !focuser.IsMoving);

            DriverConfig.clientReverse = true;
            focuser.Move(26100);
            Assert.Equal("00 00 20 64 00 00 00 00", LastMove());
        }

        [Fact]
        public void HaltLeavesThePositionWhereTheMotorStoppedInBothDirections()
        {
            Linked();
            focuser.Move(35000);
            Thread.Sleep(600);
            focuser.Halt();
            int stopped = focuser.Position;
            Assert.InRange(stopped, 25400, 27000);
            WaitFor(() => !focuser.IsMoving);
            Assert.Equal(stopped, focuser.Position);

            focuser.Move(15000);
            Thread.Sleep(600);
            focuser.Halt();
            Assert.InRange(focuser.Position, stopped - 2000, stopped - 400);
        }

        [Fact]
        public void TemperatureReadsTheProbeAndThrowsWithNoProbe()
        {
            Write("temperature", "21.5");
            Linked();
            Assert.Equal(21.5, focuser.Temperature);
            Write("temperature", "-0.5");
            Assert.Equal(-0.5, focuser.Temperature);
            File.Delete(Path.Combine(Device, "temperature"));
            Assert.Throws<PropertyNotImplementedException>(() => focuser.Temperature);
        }

        [Fact]
        public void TempCompMovesWithTheTemperatureUntilTurnedOffAndNeedsCompensationAvailable()
        {
            DriverConfig.isTempCompAvailable = true;
            DriverConfig.stepsPerDegree = 100;
            Write("temperature", "20");
            Linked();
            focuser.TempComp = true;
            Write("temperature", "21");
            WaitFor(() => focuser.Position == 24900);

            focuser.TempComp = false;
            Write("temperature", "23");
            Thread.Sleep(2500);
            Assert.Equal(24900, focuser.Position);

            DriverConfig.tempReverse = true;
            focuser.TempComp = true;
            WaitFor(() => focuser.Position == 25100);
            focuser.TempComp = false;

            DriverConfig.isTempCompAvailable = false;
            Assert.Throws<PropertyNotImplementedException>(() => focuser.TempComp = true);
        }

        [Fact]
        public void TemperatureLoggingAppendsToTheDaysLogFile()
        {
            string log = "C:\\SeltaVik_templog_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
            File.Delete(log);
            DriverConfig.isTempLoggingEnabled = true;
            DriverConfig.timerPeriod = 0;
            Write("temperature", "18.25");
            Linked();
            WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Temperature = 18.25  Position = 25000"));
            File.Delete(log);

            // A tick that cannot write the log does not stop the later ones.
            Directory.CreateDirectory(log);
            Write("temperature", "19.5");
            Thread.Sleep(1500);
            Directory.Delete(log);
            Write("temperature", "20.75");
            WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Temperature = 20.75"));
            File.Delete(log);
        }

        [Fact]
        public void HandsetStepsChangeThePosition()
        {
            Linked();
            Write("handset", "300");
            WaitFor(() => focuser.Position == 25300);
            Write("handset", "-50");
            WaitFor(() => focuser.Position == 25250);
        }

        [Fact]
        public void UnlinkSavesThePositionForTheNextFocuser()
        {
            Linked();
            focuser.Move(25200);
            WaitFor(() => !focuser.IsMoving);
            focuser.Link = false;
            Assert.False(focuser.Link);
            Assert.Equal(25200, DriverConfig.theCurrentPosition);
            Assert.False(Focuser.usb_Connected);
            Write("handset", "300");
            Thread.Sleep(1500);
            Assert.Equal(25200, focuser.Position);
            Assert.Equal(25200, new Focuser().Position);
        }
    }
}
