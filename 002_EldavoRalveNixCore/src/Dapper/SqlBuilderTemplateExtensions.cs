/*
 * Turns a SqlBuilder template's parameter objects into an object array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dapper
{
    public static class SqlBuilderTemplateExtensions
    {
        /// <summary>
        /// Reads the non-public templates list of DynamicParameters through reflection on
        /// template.Parameters, then copies it into an array.
        /// </summary>
        public static object[] ToSqliteNetParameters(this SqlBuilder.Template template) 
            => (typeof(DynamicParameters)
            .GetField("templates", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(template.Parameters) as List<object>)
            .ToArray();
    }
}
