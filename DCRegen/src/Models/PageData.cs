/*
 * Bundles a Name, a PageEnum ModeEnum and an IsJustRead flag, none of which raise change
 * notifications, plus a Clone.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class PageData : ObservableObject
    {
        public PageData()
        {
        }
        public string Name { get; set; }
        public PageEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        /// <summary>
        /// Copies all three values into a new instance.
        /// </summary>
        public PageData Clone()
        {
            PageData Page = new PageData()
            {
                ModeEnum = this.ModeEnum,
                Name = this.Name,
                IsJustRead = this.IsJustRead
            };
            return Page;
        }
    }
}
