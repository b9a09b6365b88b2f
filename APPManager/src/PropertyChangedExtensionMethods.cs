/*
 * Sets a backing field and raises PropertyChanged only when the value changes, naming the property
 * from a lambda such as () => Title. It returns false with no event when the default comparer
 * finds the values equal, and true after assigning otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace APPManager
{
    public static class PropertyChangedExtensionMethods
    {
        public static bool ChangeAndNotify<T>(this PropertyChangedEventHandler handler,
                                                  ref T field, T value, Expression<Func<T>> memberExpression)
        {
            if (memberExpression == null)
            {
                throw new ArgumentNullException("memberExpression");
            }
            var body = memberExpression.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException("Lambda must return a property.");
            }
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            // The sender is recovered by compiling the lambda's target, which for () => Title
            // inside an instance is the instance itself; when the target is not a constant, the
            // field is still set but no event is raised.
            var vmExpression = body.Expression as ConstantExpression;
            if (vmExpression != null)
            {
                LambdaExpression lambda = Expression.Lambda(vmExpression);
                Delegate vmFunc = lambda.Compile();
                object sender = vmFunc.DynamicInvoke();
                if (handler != null)
                {
                    handler(sender, new PropertyChangedEventArgs(body.Member.Name));
                }
            }
            return true;
        }
    }
}
