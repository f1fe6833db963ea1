// Stand-in for FullInspector's inspector attributes. They only steer the Unity editor's inspector,
// so each just holds its values; NotSerialized also keeps a member out of fsSerializer.
using System;

namespace FullInspector
{
    public enum CommentType
    {
        None,
        Info,
        Warning,
        Error
    }

    // Shows the member while the named member is true or, with values, equals one of them.
    public sealed class InspectorShowIfAttribute : Attribute
    {
        public string ConditionalMemberName;
        public object[] Values;

        public InspectorShowIfAttribute(string conditionalMemberName, params object[] values)
        {
            ConditionalMemberName = conditionalMemberName;
            Values = values;
        }
    }

    public sealed class InspectorHideIfAttribute : Attribute
    {
        public string ConditionalMemberName;

        public InspectorHideIfAttribute(string conditionalMemberName)
        {
            ConditionalMemberName = conditionalMemberName;
        }
    }

    public sealed class InspectorDropdownNameAttribute : Attribute
    {
        public string DisplayName;

        public InspectorDropdownNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }
    }

    public sealed class InspectorRangeAttribute : Attribute
    {
        public float Min;
        public float Max;

        public InspectorRangeAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }

    public sealed class InspectorTooltipAttribute : Attribute
    {
        public string Tooltip;

        public InspectorTooltipAttribute(string tooltip)
        {
            Tooltip = tooltip;
        }
    }

    public sealed class InspectorHeaderAttribute : Attribute
    {
        public string Header;

        public InspectorHeaderAttribute(string header)
        {
            Header = header;
        }
    }

    public sealed class InspectorCommentAttribute : Attribute
    {
        public CommentType Type;
        public string Comment;

        public InspectorCommentAttribute(string comment) : this(CommentType.Info, comment)
        {
        }

        public InspectorCommentAttribute(CommentType type, string comment)
        {
            Type = type;
            Comment = comment;
        }
    }

    public sealed class InspectorOrderAttribute : Attribute
    {
        public double Order;

        public InspectorOrderAttribute(double order)
        {
            Order = order;
        }
    }

    public sealed class InspectorButtonAttribute : Attribute
    {
    }

    public sealed class InspectorDividerAttribute : Attribute
    {
    }

    public sealed class ShowInInspectorAttribute : Attribute
    {
    }

    public sealed class NotSerializedAttribute : Attribute
    {
    }
}
