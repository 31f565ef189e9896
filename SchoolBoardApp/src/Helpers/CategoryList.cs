using System.Collections.Generic;
using System.Linq;
using DataAccess;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace SchoolBoardApp.Helpers
{
    /// <summary>
    /// Category choices for the post forms and filter; a subcategory is shown under its parent's title.
    /// </summary>
    public class CategoryList
    {
        private readonly AppDbContext context;

        public CategoryList(AppDbContext context)
        {
            this.context = context;
        }

        public List<SelectListItem> GetSelectList()
        {
            return context.Categories
                .Select(it => new SelectListItem(it.Parent == null ? it.Title : it.Parent.Title + " / " + it.Title, it.Id.ToString()))
                .AsEnumerable().OrderBy(it => it.Text).ToList();
        }
    }
}
