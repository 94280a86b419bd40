/*
 * Bundles the file, folder, user and MBOX-file repositories behind one object, so callers reach
 * all four through a single dependency.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;
using System.Linq.Expressions;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
	public interface IMBOXRepository
	{
		IFileRepository FileRepo { get; }
		IFolderRepository FolderRepo { get; }
		IUserRepository UserRepo { get; }
		IMBOXFileRepository MBOXFileRepo { get; }
	}
}
