namespace Application.Share.Types
{
    /// <summary>
    /// 流程步骤；新建的 ProcessContext 为 Stop（无人等待的结束步骤）
    /// </summary>
    public enum ProcessEventType
    {
        Stop,
        ManualTriggerProcess,
        ReadBarcodeProcess,
        BarcodeMesRequestWait,
        TrayOrigationWait,
        TrayErrorWait,
        GradingProcess,
        Calculate,
        Write,
        FeedbackProcess,
        UploadCompleteProcess,
        ConveyorLine,
        CompletedProcess,
        AllocatePlate,
        PlateFinished,
        TriggerInpostion,
        ManualTrigger,
        ReleaseModuleEvent,
        EndtWork,
    }
}
