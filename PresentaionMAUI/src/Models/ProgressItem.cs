namespace Presentaion.MAUI.Models;

/// <summary>
/// 用于传递进度条的属性
/// </summary>
public class ProgressItem
{
    /// <summary>
    /// 标题
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// 取消按钮文字
    /// </summary>
    public string CancelText { get; set; }

    /// <summary>
    /// 任务是否完成
    /// </summary>
    public bool Finished { get; set; }

    /// <summary>
    /// 设置进度
    /// </summary>
    public void UpdateProgress(float progress)
    {
        // Does nothing when no OnProgress handler has been attached.
        OnProgress?.Invoke(progress);
    }

    /// <summary>
    /// 更新进度的方法
    /// </summary>
    public Action<float> OnProgress { get; set; }

    /// <summary>
    /// 关闭弹窗的方式
    /// </summary>
    public bool Close()
    {
        // With no OnClose handler attached this returns false.
        return OnClose?.Invoke() ?? false;
    }

    /// <summary>
    /// 关闭弹窗的方法
    /// </summary>
    public Func<bool> OnClose { get; set; }
}
