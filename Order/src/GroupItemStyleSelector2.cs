/*
 * Picks a header style for each group in a grouped WPF view, using resources looked up on a shared
 * UserControl4 instance. When that instance's group_list has more than one entry, non-bottom
 * groups get the first-level style and bottom-level groups the second-level style; otherwise every
 * group gets the first-level style.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Order {
    //首笔成交界面要，要按照买卖方向对数量进行分组，由于分组move被占用，不得以使用此方法
    public class GroupItemStyleSelector2 : StyleSelector {
        public override Style SelectStyle(object item, DependencyObject container) {
            Style style;
          CollectionViewGroup group = item as CollectionViewGroup; 
          DependencyObject levelParent = VisualTreeUtil.GetParentObject(container);
          // The shared instance is created here if absent, so the FindResource calls below have a
          // control to search.
          if (UserControl4.self == null) {
              UserControl4.self = new UserControl4();

          }

            // With two grouping entries, an outer group gets FirstLevel and its bottom-level
            // subgroups get SecondLevel; with one entry there is no nesting to tell apart.
            if (UserControl4.self.group_list.Count>1 ) {
                if (!group.IsBottomLevel) {
                    style = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
                }
                else {
                    style = UserControl4.self.FindResource("GroupHeaderStyleSecondLevel") as Style;
                }
            }
            else {
                style = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }
            return style;
        }
        public CollectionViewGroup GetParent(CollectionViewGroup group) {
            CollectionViewGroup result = null;
            try {
                // Looks up Parent on the type of group.Items by reflection and reads it from the
                // group; any exception along the way makes the method return null.
                result =  (CollectionViewGroup)group.Items.GetType ().GetProperty ("Parent", BindingFlags.GetProperty).GetValue (group, null);
            } catch(Exception) {
                return null;
            }
            return result;
        }
    }
}
