using System;
using System.Drawing;
using System.Windows.Forms;

namespace ASCOM.SeltaVik
{
    /// <summary>
    /// Setup dialog of the driver. It shows the settings that DriverConfig reads; OK writes them back,
    /// has the driver reload its copies and raises initialiseEvent, and Cancel writes nothing.
    /// </summary>
    public class SetupDialogForm : Form
    {
        public event EventHandler initialiseEvent;

        private int numberTop = 12;
        private int checkTop = 12;

        private readonly NumericUpDown stepSize, maxIncrement, maxStep, minPosition, maxPosition, stepperPeriod, backlash;
        private readonly NumericUpDown stepsPerDegree, tempHyster, timerPeriod, tempDelta;
        private readonly CheckBox usbLed, absolute, clientReverse, tempCompAvailable, tempCompEnabled, tempReverse;
        private readonly CheckBox tempLogging, tempCompLogging, timerOnchange;

        public SetupDialogForm()
        {
            Text = "SeltaVik Focuser Setup";
            stepSize = AddNumber("Step size (microns)", DriverConfig.theStepSize, 0, 1000, 2);
            maxIncrement = AddNumber("Max increment", DriverConfig.theMaxIncrement, 0, 1000000, 0);
            maxStep = AddNumber("Max step", DriverConfig.theMaxStep, 0, 1000000, 0);
            minPosition = AddNumber("Min position", DriverConfig.MinPosition, 0, 1000000, 0);
            maxPosition = AddNumber("Max position", DriverConfig.MaxPosition, 0, 1000000, 0);
            stepperPeriod = AddNumber("Stepper period", DriverConfig.theStepper_period, 0, 33, 1);
            backlash = AddNumber("Backlash (steps)", DriverConfig.theBacklash, 0, 127, 0);
            stepsPerDegree = AddNumber("Steps per degree", DriverConfig.stepsPerDegree, 0, 10000, 0);
            tempHyster = AddNumber("Compensation hysteresis (C)", DriverConfig.tempHyster, 0, 10, 2);
            timerPeriod = AddNumber("Log period (ticks)", DriverConfig.timerPeriod, 0, 3600, 0);
            tempDelta = AddNumber("Log temperature change (C)", DriverConfig.tempDelta, 0, 10, 2);
            AddText("Firmware version", DriverConfig.thePicVersion);
            AddText("Driver version", DriverConfig.thePCVersion);

            usbLed = AddCheck("USB LED on", DriverConfig.theUsb_led_sense);
            absolute = AddCheck("Absolute", DriverConfig.isAbsoluteDriver);
            clientReverse = AddCheck("Reverse direction", DriverConfig.clientReverse);
            tempCompAvailable = AddCheck("Temperature compensation available", DriverConfig.isTempCompAvailable);
            tempCompEnabled = AddCheck("Temperature compensation on", DriverConfig.isTempCompEnabled);
            tempReverse = AddCheck("Reverse compensation", DriverConfig.tempReverse);
            tempLogging = AddCheck("Temperature logging", DriverConfig.isTempLoggingEnabled);
            tempCompLogging = AddCheck("Compensation logging", DriverConfig.isTempCompLoggingEnabled);
            timerOnchange = AddCheck("Log every reading", DriverConfig.tempTimerOnchange);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(440, numberTop) };
            ok.Click += OnOk;
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(530, numberTop) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(620, numberTop + 36);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
        }

        private NumericUpDown AddNumber(string text, double value, double min, double max, int decimals)
        {
            Controls.Add(new Label { Text = text, Location = new Point(12, numberTop + 2), AutoSize = true });
            NumericUpDown number = new NumericUpDown
            {
                Location = new Point(190, numberTop),
                Width = 100,
                DecimalPlaces = decimals,
                Increment = decimals == 0 ? 1 : 0.1m,
                Minimum = (decimal)min,
                Maximum = (decimal)max,
                Value = (decimal)Math.Max(min, Math.Min(max, value))
            };
            Controls.Add(number);
            numberTop += 26;
            return number;
        }

        private void AddText(string text, string value)
        {
            Controls.Add(new Label { Text = text, Location = new Point(12, numberTop + 2), AutoSize = true });
            Controls.Add(new Label { Text = value, Location = new Point(190, numberTop + 2), AutoSize = true });
            numberTop += 26;
        }

        private CheckBox AddCheck(string text, bool value)
        {
            CheckBox check = new CheckBox { Text = text, Checked = value, Location = new Point(320, checkTop), AutoSize = true };
            Controls.Add(check);
            checkTop += 26;
            return check;
        }

        private void OnOk(object sender, EventArgs e)
        {
            DriverConfig.theStepSize = (double)stepSize.Value;
            DriverConfig.theMaxIncrement = (int)maxIncrement.Value;
            DriverConfig.theMaxStep = (int)maxStep.Value;
            DriverConfig.MinPosition = (int)minPosition.Value;
            DriverConfig.MaxPosition = (int)maxPosition.Value;
            DriverConfig.theStepper_period = (double)stepperPeriod.Value;
            DriverConfig.theBacklash = (int)backlash.Value;
            DriverConfig.stepsPerDegree = (int)stepsPerDegree.Value;
            DriverConfig.tempHyster = (double)tempHyster.Value;
            DriverConfig.timerPeriod = (int)timerPeriod.Value;
            DriverConfig.tempDelta = (double)tempDelta.Value;
            DriverConfig.theUsb_led_sense = usbLed.Checked;
            DriverConfig.isAbsoluteDriver = absolute.Checked;
            DriverConfig.clientReverse = clientReverse.Checked;
            DriverConfig.isTempCompAvailable = tempCompAvailable.Checked;
            DriverConfig.isTempCompEnabled = tempCompEnabled.Checked;
            DriverConfig.tempReverse = tempReverse.Checked;
            DriverConfig.isTempLoggingEnabled = tempLogging.Checked;
            DriverConfig.isTempCompLoggingEnabled = tempCompLogging.Checked;
            DriverConfig.tempTimerOnchange = timerOnchange.Checked;

            Focuser.initialSetup();
            // The next good reading becomes the compensation baseline.
            Focuser.updateTheTemp = true;
            initialiseEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
