/*
 * Caches one database lookup per virtual id, so an id staying on the line is queried only once.
 */
namespace Application.FlowLine.Models;

/// <summary>
/// 虚拟号缓存项：虚拟号对应的档位和层号；Count 为 1 表示本轮仍在流水线上
/// </summary>
public class VirInfo
{
    public int VirId { get; set; }

    public int TrayNo { get; set; }

    public int Layer { get; set; }

    /// <summary>
    /// Zeroed before each report, then dropped if no position reads this id.
    /// </summary>
    public int Count { get; set; }
}
