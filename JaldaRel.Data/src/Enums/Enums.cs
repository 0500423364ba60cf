namespace JaldaRel.Data.Enums {
    public enum LogErrorTypes {
        Info,
        Debug,
        Warn,
        Error,
        FatalError
    }

    public enum MergeTypes {
        Move,
        Copy
    }

    public enum ProgressStatus {
        Initializing,
        Merging
    }

    /// <summary>
    /// Value names under the merger's registry key
    /// </summary>
    public enum RegistryKeys {
        ShowConfirmMerge,
        ShowConfirmMove
    }
}
