// The host's part for one driver: creates it, connects, loads the configuration, initializes,
// enables and moves the axes, prints the status, drives the light tower, terminates and
// disconnects, printing what comes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ACS.SPiiPlusNET;
using Cimetrix.CimControlFramework.Configuration;
using Cimetrix.Library;
using TALTALOR.Common.Equipment;
using TALTALOR.Peripheral.Norlerio.LightTower.S1M1;
using Axis = TALTALOR.Common.Equipment.Axis;
using Stages = TALTALOR.Peripheral.Norlerio.WaferStages;

static class Program
{
    /// <summary>
    /// Maps each command-line driver name to a factory, so a driver is constructed only once its
    /// name matches; the Sim entries build the simulated drivers of the same three stage models.
    /// </summary>
    static readonly Dictionary<string, Func<WaferStageDriverInterface>> StageDrivers = new()
    {
        ["FD"] = () => new Stages.FD.WaferStageDriver(),
        ["S1M1"] = () => new Stages.S1M1.WaferStageDriver(),
        ["S1M2"] = () => new Stages.S1M2.WaferStageDriver(),
        ["FDSim"] = () => new Stages.FD.WaferStageDriverSim(),
        ["S1M1Sim"] = () => new Stages.S1M1.WaferStageDriverSim(),
        ["S1M2Sim"] = () => new Stages.S1M2.WaferStageDriverSim(),
    };

    /// <summary>
    /// Main tries these names only after StageDrivers, so a name in both tables would always pick
    /// the stage driver.
    /// </summary>
    static readonly Dictionary<string, Func<LightTowerInterface>> TowerDrivers = new()
    {
        ["LightTower"] = () => new LightTowerDriver(),
        ["LightTowerSim"] = () => new LightTowerDriverSim(),
    };

    /// <summary>
    /// The host's own connection, separate from the driver's, used only by Output2 to read
    /// DIGITAL_OUTPUT2 back after each light tower call.
    /// </summary>
    static readonly Api Controller = new();

    static int Main(string[] args)
    {
        // A missing driver name leaves an empty string, which matches neither table and falls
        // through to the usage text; the address defaults to the local loopback.
        string name = args.Length > 0 ? args[0] : "";
        string address = args.Length > 1 ? args[1] : "127.0.0.1";
        // The connection is opened before the name is checked, so it is opened even when only the
        // usage text follows.
        Controller.OpenCommEthernetTCP(address, 701);
        if (StageDrivers.TryGetValue(name, out var stage))
            RunStage(name, stage(), address);
        else if (TowerDrivers.TryGetValue(name, out var tower))
            RunTower(tower(), address);
        else
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <driver> [address]");
            Console.Error.WriteLine("drivers: " + string.Join(", ", StageDrivers.Keys.Concat(TowerDrivers.Keys)));
            return 1;
        }
        return 0;
    }

    static void RunStage(string name, WaferStageDriverInterface stage, string address)
    {
        Console.WriteLine($"{name}: connect to {address}, configuration {Path.Combine(AppContext.BaseDirectory, ConfigurationClientService.FileName)}");
        stage.ConnectServer(address);
        // The FD and S1M2 drivers load ECS.WS themselves in Initialize.
        if (name != "FD" && name != "S1M2")
            stage.DownloadMC(ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetBranch("ECS.WS"));
        stage.Initialize();
        Console.WriteLine("initialized");
        foreach (Axis axis in new[] { Axis.Y, Axis.Rz, Axis.X, Axis.Z })
            stage.AxisEnable(axis);
        // Each point lists Y, Rz, X and Z in that order, because the Select below casts each array
        // index to Axis (0 is Y, 3 is Z); the second point moves Y to -5, Rz to -270, X to 30 and
        // Z to 0.
        foreach (double[] point in new[] { new[] { 10, -90, -20, 1.5 }, new[] { -5, -270, 30, 0.0 } })
        {
            Console.WriteLine($"Move2Point Y={point[0]} Rz={point[1]} X={point[2]} Z={point[3]}");
            stage.Move2Point(point.Select((pos, i) => new MotionParam { Ax = (Axis)i, Pos = pos }).ToList());
            Print(stage.GetStatus());
        }
        try
        {
            // FD and FDSim name the green light UserCommand_Green (bit 2); every other stage
            // driver gets StateGreen (bit 5).
            stage.LightTowerChangeSignal(name.StartsWith("FD") ? LightTowerSignal.UserCommand_Green : LightTowerSignal.StateGreen, SignalStatus.On);
            Console.WriteLine($"LightTowerChangeSignal(green, On): DIGITAL_OUTPUT2 = {Output2()}");
        }
        catch (NotImplementedException)
        {
            // A driver without light tower support still goes on to Terminate and DisconnectServer
            // below.
            Console.WriteLine("LightTowerChangeSignal: not implemented by this driver");
        }
        stage.Terminate();
        stage.DisconnectServer();
        Console.WriteLine("terminated and disconnected");
    }

    static void Print(WaferStageStatus status)
    {
        // AxisSt is walked by index, so entry i is the axis whose Axis value is i: 0 is Y, 1 is
        // Rz, 2 is X, 3 is Z.
        for (int i = 0; i < status.AxisSt.Length; i++)
        {
            AxisStatus axis = status.AxisSt[i];
            Console.WriteLine($"  AxisSt[{i}]: enable={axis.Enable} reference={axis.SetPosition} feedback={axis.ActualPosition} velocity={axis.Velocity}");
        }
        Console.WriteLine($"  wafer on stage={status.WaferOnStage} load pos={status.WaferLoadPosExist} unload pos={status.WaferUnLoadPosExist} gripper closed={status.GripperClose} robot={status.RobotExist}");
        // The 0.### format shows at most three decimals and drops trailing zeros, so 0.12345
        // prints as 0.123.
        Console.WriteLine($"  doors open L/R={status.LeftDoorOpen}/{status.RightDoorOpen} fans L/R={status.LeftFan}/{status.RightFan} chuck vacuum={status.ChuckVacuum:0.###} factory vacuum={status.FactoryVacuum:0.###} pressure={status.FactoryPressure:0.###}");
    }

    static void RunTower(LightTowerInterface tower, string address)
    {
        tower.ConnectServer(address);
        Console.WriteLine($"connected to {address}: DIGITAL_OUTPUT2 = {Output2()}");
        // Sets and clears the red output (bit 0), then clears everything, reading the word after
        // each call so every change can be seen.
        tower.ChangeSignal(LightTowerSignal.redsignal, true);
        Console.WriteLine($"ChangeSignal(redsignal, true): DIGITAL_OUTPUT2 = {Output2()}");
        tower.ChangeSignal(LightTowerSignal.redsignal, false);
        Console.WriteLine($"ChangeSignal(redsignal, false): DIGITAL_OUTPUT2 = {Output2()}");
        tower.ClearAllStatus();
        Console.WriteLine($"ClearAllStatus: DIGITAL_OUTPUT2 = {Output2()}");
        tower.DisconnectServer();
        Console.WriteLine("disconnected");
    }

    static string Output2()
    {
        // The unboxing cast needs the controller to return a boxed int for this variable.
        int word = (int)Controller.ReadVariable("DIGITAL_OUTPUT2");
        // Eight hex digits plus the binary form padded to eleven digits, one for each bit 0 to 10
        // of LightTowerSignal; with only bit 2 set this gives 0x00000004 (00000000100).
        return $"0x{word:X8} ({Convert.ToString(word, 2).PadLeft(11, '0')})";
    }
}
