/*
 * Lets dynamic code read and write dictionary entries as members: data.Color reads the Color key,
 * a missing key makes TryGetMember return false so the runtime binder throws at the call site, and
 * setting a member adds or overwrites its key.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace RevitPlugin.Adapter.R2020.Helpers
{
    public class DynamicDictionary : DynamicObject
    {
        public readonly Dictionary<string, object> Dictionary;

        public DynamicDictionary(Dictionary<string, object> dictionary)
        {
            Dictionary = dictionary;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return Dictionary.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Dictionary[binder.Name] = value;
            return true;
        }
    }
}
