/*
 * An empty case base that adds nothing to BaseEntity beyond a shared type.
 */
namespace PrinoVex.Forensic.DataProvider.Model.Common
{
	public class CaseBase : BaseEntity
	{
	}
}
