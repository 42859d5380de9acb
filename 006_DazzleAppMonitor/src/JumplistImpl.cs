/*
 * Wraps the Windows API Code Pack taskbar jump list behind IJumplist, keeping the list, the
 * current custom category and the last link in public fields. Calls must run in order: Create,
 * then CustomCategory, then Link once per item, then AddCustomCategories, then Refresh. Most
 * failures are logged through Tracer.Jumplist rather than thrown, so callers learn of failure only
 * from Create's return value.
 */
using System;
using Dazzle.Logger;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace Dazzle.AppMonitor
{
    class JumplistImpl : IJumplist
    {
        public JumpList list;
        public JumpListCustomCategory category;
        public JumpListLink jumpListLink;


        /// <summary>
        /// Returns true only when CreateJumpList did not throw; on failure, list keeps its previous
        /// value, which is null on a new instance.
        /// </summary>
        public bool Create()
        {
            bool isCreated = false;
            try
            {
                list = JumpList.CreateJumpList();
                isCreated = true;
            }
            catch (Exception e)
            {
                Tracer.Jumplist.Error("Create Jumplist error = " + e.Message);
            }
            return isCreated;
        }

        /// <summary>
        /// Each call replaces category, so a previous category is dropped unless
        /// AddCustomCategories already added it.
        /// </summary>
        public void CustomCategory(string category_name)
        {
            try
            {
                category = new JumpListCustomCategory(category_name);
            }

            catch (Exception e)
            {
                Tracer.Jumplist.Error("Create Jumplist error = " + e.Message);
            }
        }

        /*
        * This function is responsible for adding the link to the custom category
        * path: Takes the path of the command which needs to be invoked upon clicking the link
        * Arguments of the command which needs to be passes to the application
        * Name: Takes the name of the app/desktop   
        */
        public void Link(string path, string name, string iconPath = null, string arguments = null)
        {
            // Requires CustomCategory to have been called first, because category is used at the
            // end of this method.
            jumpListLink = new JumpListLink(path, name);
            // Null or empty arguments leave Arguments unset, so the link runs path with no
            // arguments.
            if (!string.IsNullOrEmpty(arguments))
            {
                jumpListLink.Arguments = arguments;
            }

            try
            {
                // Index 0 selects the first icon in the file; a failing icon is only traced, and
                // the link is still added without it.
                if (!string.IsNullOrEmpty(iconPath))
                {
                    jumpListLink.IconReference = new IconReference(iconPath, 0);
                }
            }
            catch (Exception e)
            {
                Tracer.Jumplist.Trace("Exception thrown while adding icon = " + e.Message);
            }
            // This call is outside the try block, so an exception here reaches the caller.
            category.AddJumpListItems(jumpListLink);
        }

        public void AddCustomCategories()
        {
            try
            {
                // Call this only after every Link for the category, since it adds whatever
                // category holds at that moment.
                list.AddCustomCategories(category);
            }
            catch (Exception e)
            {
                Tracer.Jumplist.Trace("Error adding category = " + e.Message);
            }
        }

        public void Refresh()
        {
            try
            {
                // Pushes the accumulated categories to the taskbar; failures are only traced.
                list.Refresh();
            }
            catch (Exception e)
            {
                Tracer.Jumplist.Trace("Exception thrown while refreshing list = " + e.Message);
            }
        }
    }
}
