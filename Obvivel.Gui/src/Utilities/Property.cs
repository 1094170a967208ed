using System;
using System.Linq.Expressions;

namespace Obvivel.Gui.Utilities
{
    public static class Property
    {
        /// <summary>
        /// The member's name: Name(() => SelectedWallType) gives "SelectedWallType".
        /// </summary>
        public static string Name<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
