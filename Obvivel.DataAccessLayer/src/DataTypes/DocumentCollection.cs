/*
 * An ordered list of Document records, as returned by repository reads.
 */
using System.Collections.Generic;

namespace Obvivel.DataAccessLayer.DataTypes
{
    public class DocumentCollection:List<Document>
    {
    }
}
