namespace Presentaion.MAUI.Models;

public class SimpleMessage
{
    /// <summary>
    /// 消息的标记
    /// </summary>
    public string Tag { get; set; }

    /// <summary>
    /// 需要携带的数据内容
    /// </summary>
    public Dictionary<string, object> Context { get; } = new();
}
