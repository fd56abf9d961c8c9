namespace Models.Settings
{
    /// <summary>
    /// The settings of one session: those of the current company and those of the employee.
    /// </summary>
    public class CommunicatorSetting
    {
        public CompanySetting CurrentCompany { get; set; } = new CompanySetting();
        public EmployeeSetting EmployeeSetting { get; set; } = new EmployeeSetting();
    }

    public class CompanySetting
    {
        public int? CompanyID { get; set; }
        public int? EmployeeID { get; set; }
        public int? Extension { get; set; }
        public int? SMSExtension { get; set; }
        public string Redial { get; set; }
        public bool? KnockOnIsActive { get; set; }
        /// <summary>
        /// With LockIP on, the phone is always reached on IP instead of the address the PBX gives.
        /// </summary>
        public bool? LockIP { get; set; }
        public string IP { get; set; }
        public OverviewSetting Overview { get; set; } = new OverviewSetting();
        public SoftphoneSetting Softphone { get; set; } = new SoftphoneSetting();
    }

    public class EmployeeSetting
    {
        public int? CurrentCompanyID { get; set; }
        public int? DefaultMessageTemplateID { get; set; }
        public string Language { get; set; }
        public bool? AlternativePhoneControl { get; set; }
        public bool? HandleAllTransfersOnBackend { get; set; }
        public bool? ShowStatusOldPriorty { get; set; }
        public bool? NotUseAsterisk { get; set; }
        public bool? Headset { get; set; }
        public bool? ShowCallerHistory { get; set; }
        public EnumRunOptions VirtualizingOption { get; set; }
    }

    public class OverviewSetting
    {
        public bool? OpenOnStartup { get; set; }
    }

    public class SoftphoneSetting
    {
        public bool? IsActive { get; set; }
    }

    public enum EnumRunOptions
    {
        Auto,
        ForceOn,
        ForceOff
    }
}
