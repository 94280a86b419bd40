/*
 * Entity Framework Core mapping for User, taken entirely from the shared resource configuration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    internal class UserConfiguration : ResourceConfiguration<User>
    {
    }
}
