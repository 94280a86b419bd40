using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// A user's master list of Outlook categories; items carry Graph OutlookCategories.
    /// </summary>
    public class CategoryProvider : MicrosoftBaseProvider<CategoryItem>, ICategoryProvider<CategoryItem>
    {
        public override CategoryItem Read(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToCategoryItem(Client.GetCategory(UserEmailID, ProviderSelect.ItemID)), "Error reading category");
        }

        public override IPageIterator<CategoryItem> Read(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, () => Invoke(Client => Client.ListCategories(UserEmailID).Select(ToCategoryItem).ToList(), "Error getting category page data"));
        }

        /// <summary>
        /// Adds the category; one of that name already there is taken as it is.
        /// </summary>
        public override CategoryItem Write(CategoryItem Item)
        {
            OutlookCategory Source = Item.Item as OutlookCategory;
            string Name = Source?.DisplayName ?? Item.ItemName;
            try
            {
                return Invoke(Client => ToCategoryItem(Client.CreateCategory(UserEmailID, new OutlookCategory { DisplayName = Name, Color = Source?.Color })), "Error writing category");
            }
            catch (ProviderException ex) when (IsConflict(ex))
            {
                return Invoke(Client => ToCategoryItem(Client.ListCategories(UserEmailID).First(c => string.Equals(c.DisplayName, Name, StringComparison.OrdinalIgnoreCase))), "Error writing category");
            }
        }

        private CategoryItem ToCategoryItem(OutlookCategory Category)
        {
            return new CategoryItem(UserEmailID, Category)
            {
                ItemID = Category.Id,
                ItemName = Category.DisplayName,
                ParentItemID = RootID,
            };
        }
    }
}
