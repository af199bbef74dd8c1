using System;
using System.Threading;
using ASCOM.Interface;

namespace FocuserClient
{
    /// <summary>
    /// Does the part of an astronomy program that loads the driver: creates it by its DeviceID and
    /// runs the commands given on the command line through IFocuser, printing what each returns.
    /// </summary>
    public static class Program
    {
        private const string DeviceId = "ASCOM.SeltaVik.Focuser";

        [STAThread]
        public static void Main(string[] args)
        {
            Type driverType = Type.GetType(DeviceId + ", ASCOM.SeltaVik", true);
            IFocuser focuser = (IFocuser)Activator.CreateInstance(driverType);
            for (int i = 0; i < args.Length; i++)
            {
                string command = args[i];
                try
                {
                    switch (command)
                    {
                        case "register":
                            ASCOM.SeltaVik.Focuser.RegisterASCOM(driverType);
                            Console.WriteLine("registered " + DeviceId);
                            break;
                        case "unregister":
                            ASCOM.SeltaVik.Focuser.UnregisterASCOM(driverType);
                            Console.WriteLine("unregistered " + DeviceId);
                            break;
                        case "link":
                        case "unlink":
                            focuser.Link = command == "link";
                            Console.WriteLine("Link " + focuser.Link);
                            break;
                        case "sleep":
                            Thread.Sleep((int)(double.Parse(args[++i]) * 1000));
                            break;
                        case "info":
                            Console.WriteLine("Name " + focuser.Name + "\nDescription " + focuser.Description
                                + "\nDriverInfo " + focuser.DriverInfo + "\nDriverVersion " + focuser.DriverVersion
                                + "\nAbsolute " + focuser.Absolute + "\nMaxIncrement " + focuser.MaxIncrement
                                + "\nMaxStep " + focuser.MaxStep + "\nStepSize " + focuser.StepSize
                                + "\nTempCompAvailable " + focuser.TempCompAvailable + "\nTempComp " + focuser.TempComp);
                            break;
                        case "move":
                            focuser.Move(int.Parse(args[++i]));
                            Console.WriteLine("Position " + focuser.Position);
                            break;
                        case "wait":
                            while (focuser.IsMoving) Thread.Sleep(250);
                            Console.WriteLine("Position " + focuser.Position);
                            break;
                        case "halt":
                            focuser.Halt();
                            Console.WriteLine("Position " + focuser.Position);
                            break;
                        case "position":
                            Console.WriteLine("Position " + focuser.Position);
                            break;
                        case "temperature":
                            Console.WriteLine("Temperature " + focuser.Temperature);
                            break;
                        case "tempcomp":
                            focuser.TempComp = args[++i] == "on";
                            Console.WriteLine("TempComp " + focuser.TempComp);
                            break;
                        case "setup":
                            focuser.SetupDialog();
                            Console.WriteLine("setup closed");
                            break;
                        default:
                            Console.WriteLine("unknown command " + command);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(command + ": " + (e.InnerException ?? e).Message);
                }
            }
        }
    }
}
