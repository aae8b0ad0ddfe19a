/// <summary>
/// Four system test cases: loading the reef list, one reef, all reefs, and downloading memory.
/// </summary>
public enum SystemTest { LoadReefList, LoadReef, LoadAllReefs, DownloadMemory, }
