/*
 * Reduces a StackTrace to one "Type.Method" line per frame. Frames whose text contains
 * ExecutionContext, "Task." or ThreadPool are dropped, and a frame without a declaring type prints
 * as null.Method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Dalnolin.Log
{
    public static class StackTraceExtensions
    {
        public static string BriefStack(this StackTrace s)
        {
            var stack = String.Empty;
            var filters = new List<string>() { "ExecutionContext", "Task.", "ThreadPool", };

            foreach (var frame in s.GetFrames())
            {
                // Matching is a case-sensitive substring test, so a method on a type named
                // UploadTask also contains "Task." and is dropped.
                var typeName = frame.GetMethod().DeclaringType == null ? "null" : frame.GetMethod().DeclaringType.Name;
                var stackItem = typeName + "." + frame.GetMethod().Name;
                if (!filters.Any(filter => stackItem.Contains(filter)))
                {
                    stack += stackItem + "\r\n";
                }
            }
            return stack;
        }

        public static string BriefStack(this StackTrace s, int framesCount)
        {
            var stack = String.Empty;
            var filters = new List<string>() { "ExecutionContext", "Task.", "ThreadPool", };

            // The count is applied before filtering, so a framesCount of 5 with two filtered
            // frames returns three lines.
            foreach (var frame in s.GetFrames().Take(framesCount))
            {
                var typeName = frame.GetMethod().DeclaringType == null ? "null" : frame.GetMethod().DeclaringType.Name;
                var stackItem = typeName + "." + frame.GetMethod().Name;
                if (!filters.Any(filter => stackItem.Contains(filter)))
                {
                    stack += stackItem + "\r\n";
                }
            }
            return stack;
        }
    }
}
