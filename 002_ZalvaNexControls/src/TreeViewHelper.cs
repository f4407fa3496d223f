/*
 * Extension methods that walk a TreeView's item containers recursively, either to expand every
 * node or to find, select and focus one data item. Both reach children through
 * ItemContainerGenerator.ContainerFromItem, so they visit only items whose containers exist. When
 * expanding a node has not yet produced its child containers, a self-removing StatusChanged
 * handler resumes the walk once generation completes.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.Controls
{
    public static class TreeViewHelper
    {
        #region ExpandAll extension method
        public static void ExpandAll(this TreeView treeView)
        {
            ExpandSubContainers(treeView);
        }

        private static void ExpandSubContainers(ItemsControl parentContainer)
        {
            foreach (object item in parentContainer.Items)
            {
                // ContainerFromItem yields null for items without a generated container; those
                // items and leaf containers are skipped.
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (currentContainer != null && currentContainer.Items.Count > 0)
                {
                    currentContainer.IsExpanded = true;
                    if (currentContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        // The handler is declared as null first so the delegate can refer to
                        // itself and unsubscribe; intermediate generator statuses are ignored
                        // until ContainersGenerated arrives.
                        EventHandler eh = null;
                        eh = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                            {
                                ExpandSubContainers(currentContainer);
                                currentContainer.ItemContainerGenerator.StatusChanged -= eh;
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                    }
                    else
                    {
                        ExpandSubContainers(currentContainer);
                    }
                }
            }
        }
        #endregion

        #region SelectItem extension method
        public static void SelectItem(this TreeView treeView, object item)
        {
            ExpandAndSelectItem(treeView, item);
        }

        private static bool ExpandAndSelectItem(ItemsControl parentContainer, object itemToSelect)
        {
            // The direct children are checked before any descent, so a match at a shallower level
            // wins. Matching uses object ==, which is reference equality.
            foreach (object item in parentContainer.Items)
            {
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (item == itemToSelect && currentContainer != null)
                {
                    currentContainer.IsSelected = true;
                    currentContainer.BringIntoView();
                    currentContainer.Focus();
                    return true;
                }
            }
            bool pending = false;
            foreach (object item in parentContainer.Items)
            {
                TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (currentContainer != null && currentContainer.Items.Count > 0)
                {
                    // Remembers the prior expansion so that a synchronous search that finds
                    // nothing can restore it.
                    bool expanded = currentContainer.IsExpanded;
                    currentContainer.IsExpanded = true;
                    // In this branch the search continues after this method has returned. The
                    // result then counts the item as possibly found here, and the loop moves
                    // on to later siblings.
                    if (currentContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        EventHandler eh = null;
                        eh = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                            {
                                // The deferred search collapses the node on failure, whatever its
                                // expansion was before.
                                if (!ExpandAndSelectItem(currentContainer, itemToSelect))
                                    currentContainer.IsExpanded = false;
                                currentContainer.ItemContainerGenerator.StatusChanged -= eh;
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += eh;
                        pending = true;
                    }
                    else if (!ExpandAndSelectItem(currentContainer, itemToSelect))
                    {
                        currentContainer.IsExpanded = expanded;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            // True means the item was found synchronously or some subtree is still being searched;
            // false means no generated container matched.
            return pending;
        }
        #endregion
    }
}
