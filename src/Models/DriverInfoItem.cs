namespace PCOptimizer.Models;

public class DriverInfoItem
{
    public string DeviceName { get; set; } = "";
    public string DriverVersion { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public bool IsSigned { get; set; }
    public string Status { get; set; } = "";
    public string DriverDate { get; set; } = "";
    public bool IsOutdated { get; set; }
    public string Category { get; set; } = "";
    public bool HasProblem { get; set; }
}
