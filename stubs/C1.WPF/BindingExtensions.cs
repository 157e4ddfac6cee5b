// Stand-in for the outside base control library: Binding.From, which points a binding at a
// source object and at the property path named by a lambda, e.g. x => x.RichTextBox.Zoom.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;

namespace C1.WPF
{
    public static class BindingExtensions
    {
        /// <summary>Sets the binding's Source to source and its Path to the member chain of path; returns the binding.</summary>
        public static Binding From<T>(this Binding binding, T source, Expression<Func<T, object>> path)
        {
            var names = new List<string>();
            var e = path.Body;
            if (e.NodeType == ExpressionType.Convert)
                e = ((UnaryExpression)e).Operand;
            for (var m = e as MemberExpression; m != null; m = m.Expression as MemberExpression)
                names.Insert(0, m.Member.Name);
            binding.Source = source;
            binding.Path = new PropertyPath(string.Join(".", names));
            return binding;
        }
    }
}
