/*
 * Supplies the rows for an Android list of menu entries, turning each entry of the list given at
 * construction into one of three inflated layouts. GetItemViewType classifies an entry by its
 * runtime type as a divider, a separator or an ordinary item. GetView uses that type to choose the
 * layout when no recycled view is passed, and to decide whether to fill in an icon and a title.
 * Item icons are looked up by name from the entry's Screen value, with a default drawable as the
 * fallback. The field refers to the caller's own list object, so Count and the rows reflect later
 * changes to that list.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using MelleDor.Core.Menu;

namespace MelleDor.Adapters
{
    public class MenuItemAdapter : BaseAdapter
    {
        /// <summary>
        /// This refers to the list passed to the constructor, and every position argument indexes
        /// into it.
        /// </summary>
        List<MelleDor.Core.Menu.MenuItem> items;
        Activity context;

        /// <summary>
        /// Android requires view type values to run from 0 to ViewTypeCount minus one, so
        /// TYPE_MAX_COUNT is SEPARATOR + 1, which is 3.
        /// </summary>
        private const int TYPE_ITEM = 0;
        private const int TYPE_DIVIDER = 1;
        private const int TYPE_SEPARATOR = 2;
        private const int TYPE_MAX_COUNT = TYPE_SEPARATOR + 1;

        #region constructor    

        public MenuItemAdapter(Activity activity, List<MelleDor.Core.Menu.MenuItem> list)
        {
            this.items = list;
            this.context = activity;
        }

        #endregion

        #region methods for/from SuperClass/Interface

        /// <summary>
        /// Get the view for the item.
        /// </summary>
        /// <param name="position">Item position</param>
        /// <returns>Returns the view</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MelleDor.Core.Menu.MenuItem item = this.items[position];

            // A null entry yields a null row view instead of an inflated layout.
            if (item == null)
            {
                return null;
            }

            int itemType = GetItemViewType(position);

            // ListView only hands back a recycled view of the same view type, so a non-null
            // convertView already has the right layout and is reused as it is.
            if (convertView == null)
            {
                switch (itemType)
                {
                    case TYPE_SEPARATOR:
                        convertView = this.context.LayoutInflater.Inflate(Resource.Layout.view_menu_separator, parent, false) as LinearLayout;
                        if (convertView != null)
                        {
                            // Divider and separator rows are disabled and made non-clickable once,
                            // when they are inflated.
                            convertView.Enabled = false;
                            convertView.Clickable = false;
                        }
                        break;

                    case TYPE_DIVIDER:
                        convertView = this.context.LayoutInflater.Inflate(Resource.Layout.view_menu_divider, parent, false) as LinearLayout;
                        if (convertView != null)
                        {
                            convertView.Enabled = false;
                            convertView.Clickable = false;
                        }
                        break;

                    //Intentionally handled the same as the default
                    case TYPE_ITEM:
                    default:
                        convertView = this.context.LayoutInflater.Inflate(Resource.Layout.view_menu_item, parent, false) as LinearLayout;
                        if (convertView != null)
                        {
                            // Only ordinary item rows get the selector background.
                            convertView.SetBackgroundResource(Resource.Drawable.Selector);
                        }
                        break;
                }
            }

            ImageView icon = null;
            TextView title = null;
            if (convertView != null)
            {
                icon = convertView.FindViewById(Resource.Id.menu_item_icon) as ImageView;
                title = convertView.FindViewById(Resource.Id.menu_item_title) as TextView;
            }

            switch (itemType)
            {
                case TYPE_ITEM:
                    if (icon != null)
                    {
                        // An entry that is not a MenuNavigationItem reaches GetResourceIconForItem
                        // as null and gets the default icon.
                        icon.SetImageResource(GetResourceIconForItem(item as MenuNavigationItem));
                    }
                    if (title != null)
                    {
                        title.SetText((item as MenuNavigationItem).Title, TextView.BufferType.Normal);
                    }
                    if (convertView != null)
                    {
                        // This is reset on every bind, because a recycled item view keeps whatever
                        // state it had before.
                        convertView.Enabled = true;
                    }
                    break;

                //For now, we don't do anything for the other item types in the Get View code.
                case TYPE_DIVIDER:
                    break;

                case TYPE_SEPARATOR:
                    break;
            }

            // This disposes the managed wrappers of the looked-up child views, while the views
            // themselves stay inside convertView.
            icon?.Dispose();
            title?.Dispose();

            return convertView;
        }

        private int GetResourceIconForItem(MenuNavigationItem item)
        {
            // ic_menu_options is the fallback when there is no entry or no matching drawable.
            int resource = Resource.Drawable.ic_menu_options;

            if (item == null)
            {
                return resource;
            }

            //Try to get the resource ID for the icon itself, and use it if exists, otherwise return the default. 
            int resourceID = Application.Context.Resources.GetIdentifier("ic_menu_" + item.Screen.ToString().ToLower(), "drawable", Application.Context.PackageName);
            // For example, a Screen whose string form is Home looks up the drawable ic_menu_home,
            // and GetIdentifier returns 0 when no such drawable exists, so the default stays.
            if (resourceID > 0)
            {
                resource = resourceID;
            }

            return resource;
        }

        /// <summary>
        /// Amount of items in the list
        /// </summary>
        public override int Count
        {
            get
            {
                return this.items.Count;
            }
        }


        /// <summary>
        /// Returns item at the position.
        /// </summary>
        /// <param name="position">Position in the list</param>
        /// <returns>Member of the list</returns>
        public override Java.Lang.Object GetItem(int position)
        {
            // This returns the position itself, not the entry, and GetItemAtPosition gives the
            // entry.
            return position;
        }

        /// <summary>
        /// Get item id at the position
        /// </summary>
        /// <param name="position">Position in the list</param>
        /// <returns>Item id</returns>
        public override long GetItemId(int position)
        {
            // Ids are plain positions, so they shift if the list is reordered.
            return position;
        }

        public MelleDor.Core.Menu.MenuItem GetItemAtPosition(int position)
        {
            // This returns null only when no list was supplied, and an out-of-range position still
            // throws from the list indexer.
            if (this.items != null)
            {
                return this.items[position];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get the viewtype for the item.
        /// </summary>
        /// <param name="position">Item position</param>
        /// <returns>Returns the viewtype</returns>
        public override int GetItemViewType(int position)
        {
            // Type patterns never match null, so a null entry falls through to the default case
            // and reports TYPE_ITEM.
            switch (this.items[position])
            {
                case MenuDivider _:
                    return TYPE_DIVIDER;

                case MenuSeperator _:
                    return TYPE_SEPARATOR;

                default:
                    return TYPE_ITEM;
            }
        }

        /// <summary>
        /// Get the amount of view(item)types in the list.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return TYPE_MAX_COUNT;
            }
        }

        #endregion
    }
}
