/*
 * Protein attribute kinds; with no Default member, Net_Protein_Gain is zero.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum ProteinAttributeTypeEnum
    {
        Net_Protein_Gain,
        Efficiency,
        Total_Protein_Gain,
        Net_Protein_Maintenance,
        Total_Protein_Requirement,
        Metabolizable_Protein_Diet
    }
}
