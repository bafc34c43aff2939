/*
 * Energy attribute kinds with explicit values 1 to 15, fixed regardless of declaration order; zero
 * is no member.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum EnergyAttributeTypeEnum
    {
        DMI = 1,
        SMW = 2,
        SBW = 3,
        SWG = 4,
        EBW = 5,
        EBG = 6,
        EQSBW = 7,
        EQEBW = 8,
        Elg = 9,
        Elm = 10,
        Diet_Elm = 11,
        Food_Maintenance = 12,
        Food_Gain = 13,
        Diet_Req_Elg = 14,
        Diet_EM = 15
    }
}
