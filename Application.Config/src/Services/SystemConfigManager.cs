/*
 * Reads the system configuration from an injected config store when constructed and writes it back
 * on Save, with Config holding the current in-memory copy. SystemConfigProvider takes that manager
 * and is exported under four provider interfaces.
 */
using Application.Config.Models;
using Cores.Configs;
using Cores.Ioc;
using Hardware.FlowLine;
using Hardware.GradingMachine;
using Hardware.Scanner;

namespace Application.Config.Services;

[ExportedService(AutoIntilize = true)]
public class SystemConfigManager
{
    private readonly IConfigManager _congManager;

    public SystemConfigModel Config {get;set;}

    public SystemConfigManager(IConfigManager congManager)
    {
        _congManager = congManager;
        // Loading in the constructor means Config is set before any caller can reach the manager,
        // unless Read throws.
        Load();
    }

    public void Load()
    {
        // A null read, such as when nothing is stored under the key yet, falls back to a default
        // model, so Config is not null after Load.
        Config = _congManager.Read<SystemConfigModel>(ConfigKey.SystemConfig) ?? new SystemConfigModel();
    }

    public void Save()
    {
        // Changes made to Config's properties reach the store only when Save is called. Calling
        // Load first discards unsaved edits.
        _congManager.Write(ConfigKey.SystemConfig, Config);
    }
}

[ExportedService(typeof(Share.Configs.ISystemConfigProvider), typeof(IScannerConfigProvider), typeof(IGradingMachineConfigProvider), typeof(IFlowLineConfigProvider))]
public class SystemConfigProvider : Share.Configs.ISystemConfigProvider, IScannerConfigProvider, IGradingMachineConfigProvider, IFlowLineConfigProvider
{
    private readonly SystemConfigManager _systemConfigManager;

    public event Action? OnChanged;

    public FlowLineConfig FlowLineConfig { get; private set; }
    public ScannerConfig ScannerConfig { get; private set; }
    public GradingMachineConfig GradingMachineConfig { get; private set; }
    public SystemConfigProvider(SystemConfigManager systemConfigManager)
    {
        _systemConfigManager = systemConfigManager;
        Initilize();
    }

    private void Initilize()
    {

    }
}
