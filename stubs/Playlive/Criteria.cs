// Stand-in for the Playlive SDK query model: criteria with field and property filters, searches,
// ordering and paging, which the stand-in server applies to what it stores.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Selrolor.Playlive
{
    public class FilterOperator
    {
        public readonly string Value;
        public FilterOperator(string value) { Value = value; }
        public override string ToString() { return Value; }
    }

    public static class FilterOperators
    {
        public static new readonly FilterOperator Equals = new FilterOperator("equals");
        public static readonly FilterOperator NotEquals = new FilterOperator("not_equals");
        public static readonly FilterOperator Greater = new FilterOperator("greater");
        public static readonly FilterOperator Lesser = new FilterOperator("lesser");
        public static readonly FilterOperator GreaterEquals = new FilterOperator("greater_equals");
        public static readonly FilterOperator LesserEquals = new FilterOperator("lesser_equals");
        public static readonly FilterOperator In = new FilterOperator("in");
        public static readonly FilterOperator Between = new FilterOperator("between");
    }

    public class PropertyCastType
    {
        public readonly string Value;
        public PropertyCastType(string value) { Value = value; }
    }

    public static class PropertyCastTypes
    {
        public static readonly PropertyCastType Integer = new PropertyCastType("integer");
        public static readonly PropertyCastType Float = new PropertyCastType("float");
        public static readonly PropertyCastType String = new PropertyCastType("string");
    }

    /// <summary>One condition. Keys of Criteria.Filters name a property unless IsField is set.</summary>
    public class Filter
    {
        public object Value;
        public object SecondValue;
        public FilterOperator Operator;
        public PropertyCastType PropertyCastType;
        public bool IsField;

        internal bool Matches(object actual)
        {
            string op = Operator != null ? Operator.Value : FilterOperators.Equals.Value;
            if (op == FilterOperators.In.Value || (Value is IEnumerable && !(Value is string)))
            {
                foreach (object v in (IEnumerable)Value)
                    if (Compare(actual, v) == 0) return true;
                return false;
            }
            if (op == FilterOperators.Between.Value)
                return actual != null && Compare(actual, Value) >= 0 && Compare(actual, SecondValue) <= 0;
            if (actual == null)
                return op == FilterOperators.NotEquals.Value ? Value != null : Value == null && op == FilterOperators.Equals.Value;
            int c = Compare(actual, Value);
            switch (op)
            {
                case "not_equals": return c != 0;
                case "greater": return c > 0;
                case "lesser": return c < 0;
                case "greater_equals": return c >= 0;
                case "lesser_equals": return c <= 0;
                default: return c == 0;
            }
        }

        /// <summary>Numbers and dates compare by value, anything else by its invariant text.</summary>
        internal static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is DateTime da && b is DateTime db) return da.CompareTo(db);
            if (TryNumber(a, out double na) && TryNumber(b, out double nb)) return na.CompareTo(nb);
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }

        static bool TryNumber(object o, out double d)
        {
            d = 0;
            if (o is bool || o is DateTime) return false;
            if (o is IConvertible && !(o is string)) { d = Convert.ToDouble(o, CultureInfo.InvariantCulture); return true; }
            return o is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }
    }

    public class Filters : Dictionary<string, Filter>
    {
        public void SetFieldFilter(EntityField field, object value, FilterOperator op = null)
        {
            this["@" + field.Value] = new Filter { Value = value, Operator = op ?? FilterOperators.Equals, IsField = true };
        }

        public void SetPropertyFilter(string name, object value, FilterOperator op = null, PropertyCastType castType = null)
        {
            this[name] = new Filter { Value = value, Operator = op ?? FilterOperators.Equals, PropertyCastType = castType };
        }
    }

    /// <summary>An entity's own field (not one of its free-form properties).</summary>
    public class EntityField
    {
        public readonly string Value;
        public EntityField(string value) { Value = value; }
        public override string ToString() { return Value; }
    }

    public enum SortOrders
    {
        Ascending,
        Descending
    }

    public class OrderBy
    {
        public EntityField Field;
        public SortOrders Order;
        public OrderBy(EntityField field, SortOrders order) { Field = field; Order = order; }
    }

    public class Criteria
    {
        public Filters Filters = new Filters();
        /// <summary>Field or property name to text that the value must contain.</summary>
        public Dictionary<string, string> Searches = new Dictionary<string, string>();
        public OrderBy OrderBy;
        public uint Offset;
        public uint Limit;

        public void SetFieldFilter(EntityField field, object value, FilterOperator op = null)
        {
            Filters.SetFieldFilter(field, value, op);
        }

        public void SetFieldFilterBetween(EntityField field, object from, object to)
        {
            Filters["@" + field.Value] = new Filter { Value = from, SecondValue = to, Operator = FilterOperators.Between, IsField = true };
        }

        public void SetPropertyFilter(string name, object value, FilterOperator op = null, PropertyCastType castType = null)
        {
            Filters.SetPropertyFilter(name, value, op, castType);
        }

        public void SetFieldSearch(EntityField field, string text)
        {
            Searches["@" + field.Value] = text;
        }

        /// <summary>
        /// Filters, orders and pages entities; field(entity, name) reads a field, properties(entity)
        /// gives the free-form properties.
        /// </summary>
        public List<T> Apply<T>(IEnumerable<T> all, Func<T, string, object> field, Func<T, IDictionary<string, object>> properties)
        {
            Func<T, string, object> read = (e, key) =>
            {
                if (key.StartsWith("@")) return field(e, key.Substring(1));
                IDictionary<string, object> props = properties(e);
                return props != null && props.TryGetValue(key, out object v) ? v : null;
            };
            IEnumerable<T> q = all.Where(e => Filters.All(f => f.Value.Matches(read(e, f.Key))));
            q = q.Where(e => Searches.All(s =>
            {
                object v = read(e, s.Key);
                return v != null && Convert.ToString(v, CultureInfo.InvariantCulture).IndexOf(s.Value ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
            }));
            if (OrderBy != null)
            {
                Comparison<T> cmp = (a, b) => Filter.Compare(field(a, OrderBy.Field.Value), field(b, OrderBy.Field.Value));
                List<T> sorted = q.ToList();
                sorted.Sort(OrderBy.Order == SortOrders.Descending ? (a, b) => cmp(b, a) : cmp);
                q = sorted;
            }
            q = q.Skip((int)Offset);
            if (Limit > 0) q = q.Take((int)Limit);
            return q.ToList();
        }
    }

    public class ProfileCriteria : Criteria
    {
        public bool IncludeInventories = true;
    }

    public class ResourceCriteria : Criteria
    {
        public uint? Version;
        /// <summary>When false, resources of any version match.</summary>
        public bool Strict = true;
    }

    public static class ProfileFields
    {
        public static readonly EntityField Id = new EntityField("id");
        public static readonly EntityField AccountId = new EntityField("account_id");
        public static readonly EntityField Name = new EntityField("name");
        public static readonly EntityField Created = new EntityField("created");
        public static readonly EntityField Updated = new EntityField("updated");
    }

    public static class MessageFields
    {
        public static readonly EntityField Id = new EntityField("id");
        public static readonly EntityField Destination = new EntityField("destination");
        public static readonly EntityField SenderProfileId = new EntityField("sender_profile_id");
        public static readonly EntityField Created = new EntityField("created");
    }

    public static class ResourceFields
    {
        public static readonly EntityField Id = new EntityField("id");
        public static readonly EntityField Label = new EntityField("label");
        public static readonly EntityField Mimetype = new EntityField("mimetype");
        public static readonly EntityField Version = new EntityField("version");
    }

    public static class ClanFields
    {
        public static readonly EntityField Id = new EntityField("id");
        public static readonly EntityField Name = new EntityField("name");
        public static readonly EntityField MembersCount = new EntityField("members_count");
    }

    public static class ItemUpgradeFields
    {
        public static readonly EntityField Id = new EntityField("id");
        public static readonly EntityField ProfileId = new EntityField("profile_id");
    }

    public static class AccountOAuthFields
    {
        public static readonly EntityField UserId = new EntityField("user_id");
        public static readonly EntityField ProviderName = new EntityField("provider_name");
    }
}
