// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

// App.config's PackageChannel is parsed into both enums by name, so they keep the same members.

/// <summary>The sales channel the build is packaged for.</summary>
public enum PayServicesPlatform
{
    SERVICES_V1, SERVICES_V2, TorritixZh, ElnorioL, SEM, Elnorio, BRITELIN_PAY, EvritraIntermodal
}

/// <summary>The same channel, as the analytics services name it.</summary>
public enum DataServicesPlatform
{
    SERVICES_V1, SERVICES_V2, TorritixZh, ElnorioL, SEM, Elnorio, BRITELIN_PAY, EvritraIntermodal
}
