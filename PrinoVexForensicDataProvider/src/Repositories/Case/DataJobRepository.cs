/*
 * Generic repository for case-database entities that are both BaseEntity and IDataJob; it adds
 * nothing to BaseCaseContextRepository, giving job repositories such as the export one a shared
 * base.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using PrinoVex.Forensic.Common;
using System.Linq.Expressions;


namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class DataJobRepository<T> : BaseCaseContextRepository<T>,IDataJobRepository<T> where T: BaseEntity,IDataJob
    {
        public DataJobRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
       
    }
}
