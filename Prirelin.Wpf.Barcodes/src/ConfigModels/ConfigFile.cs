/*
 * Configuration shape with an application title and an OnFinished section holding webhook strings.
 */
namespace Prirelin.Wpf.Barcodes.ConfigModels;

public sealed class ConfigFile
{
    public string AppTitle { get; set; }


    public OnFinished OnFinished { get; set; }
}

public sealed class OnFinished
{

    public string[] Webhooks { get; set; }
}
