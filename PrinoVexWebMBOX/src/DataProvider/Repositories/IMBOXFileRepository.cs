/*
 * Adds to the MBOXFile repository a scan-completion check and marker keyed by SourceID, plus
 * GetActiveFile, which returns one MBOXFile.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;
using System.Linq.Expressions;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
	public interface IMBOXFileRepository : IBaseRepository<MBOXFile>
	{
		bool IsScanCompeted(string SourceID);
		void MarkScanCompeted(string SourceID);
		MBOXFile GetActiveFile();
	}
}
