using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ASCOM.SeltaVik.Tests
{
    public class ProfileTests : DriverTest
    {
        [Fact]
        public void RegisterPutsTheDriverUnderFocuserDriversAndUnregisterRemovesIt()
        {
            const string key = @"Software\ASCOM\Focuser Drivers\ASCOM.SeltaVik.Focuser";
            Focuser.RegisterASCOM(typeof(Focuser));
            using (RegistryKey driver = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal("SeltaVik Focuser", driver.GetValue(""));
            }
            Focuser.UnregisterASCOM(typeof(Focuser));
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }

        [Fact]
        public void SettingsReadTheirDefaultsUntilWrittenAndANewFocuserReadsWhatWasWritten()
        {
            Focuser driver = new Focuser();
            Assert.Equal(150000, driver.MaxStep);
            Assert.Equal(36, driver.StepSize);
            Assert.Equal(25000, driver.Position);
            Assert.Equal("X.X", DriverConfig.thePicVersion);
            Assert.True(DriverConfig.isAbsoluteDriver);
            Assert.False(driver.TempCompAvailable);

            DriverConfig.theMaxStep = 5000;
            DriverConfig.theStepSize = 4.5;
            DriverConfig.theCurrentPosition = 1234;
            driver = new Focuser();
            Assert.Equal(5000, driver.MaxStep);
            Assert.Equal(4.5, driver.StepSize);
            Assert.Equal(1234, driver.Position);
        }

        private static void WhenOpen(System.Action<SetupDialogForm> act)
        {
            System.EventHandler idle = null;
            idle = (sender, e) =>
            {
                SetupDialogForm form = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault();
                if (form == null || !form.Visible) return;
                Application.Idle -= idle;
                act(form);
            };
            Application.Idle += idle;
        }

        private static void Set(Form form, string label, decimal value)
        {
            Control text = form.Controls.OfType<Label>().Single(l => l.Text == label);
            ((NumericUpDown)form.Controls[form.Controls.IndexOf(text) + 1]).Value = value;
        }

        [Fact]
        public void SetupDialogOkKeepsTheValuesAndResendsTheSettingsAndCancelWritesNothing()
        {
            Linked();
            WhenOpen(form =>
            {
                Set(form, "Max step", 40000);
                Set(form, "Backlash (steps)", 9);
                ((Button)form.AcceptButton).PerformClick();
            });
            focuser.SetupDialog();
            Assert.Equal(40000, DriverConfig.theMaxStep);
            Assert.Equal(40000, focuser.MaxStep);
            // initialiseEvent had the linked driver send the new settings.
            WaitFor(() => Reports().Contains("00 30 00 16 09 00 00 00"));

            WhenOpen(form =>
            {
                Set(form, "Max step", 1);
                ((Button)form.CancelButton).PerformClick();
            });
            focuser.SetupDialog();
            Assert.Equal(40000, DriverConfig.theMaxStep);
        }
    }
}
