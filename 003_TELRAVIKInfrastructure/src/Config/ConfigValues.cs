namespace TELRAVIK.Infrastructure.Config
{
  /// <summary>
  /// These are compile-time constants. Assemblies that reference them embed the values, so after a
  /// change those assemblies must be rebuilt to pick it up.
  /// </summary>
  public static class ConfigValues
  {
    //Adotado para cálculo da porcentagem de aporte de energia por serviço (lactação a pasto)
    public const double SMW = 611;

    //Coefficients from result formulate page on Formulation Tool
    public const double INTERCEPT_FORMULATE = 1.529153655;
    public const double PV = 0.005638876;
    public const double DMI = -0.331595205;
    public const double GAIN = 0.758073828;
    public const double PV_MULTIPLICATED_DMI = -0.000442856;
    public const double DMI_MULTIPLICATED_DMI = 0.023273148;
    public const double PV_MULTIPLICATED_GAIN = 0.001142058;
    public const double DMI_MULTIPLICATED_GAIN = -0.072124914;
    public const double GAIN_MULTIPLICATED_GAIN = 0.012811581;

    //Coefficients from result info page on Formulation Tool
    public const double INTERCEPT_INFO = -0.542368177;
    public const double GMD = 0.764974716;
    public const double PVM = 0.030239872;
    public const double PVM_PVM = -0.0000181896;
  }
}
