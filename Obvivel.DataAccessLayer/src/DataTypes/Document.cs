/*
 * A string-keyed dictionary that holds one record's fields as plain objects.
 */
using System.Collections.Generic;

namespace Obvivel.DataAccessLayer.DataTypes
{
    public class Document : Dictionary<string, object>
    {

    }
}
