/*
 * Marker attribute; a public method carrying it gets no debug controls.
 */
using System;
using System.Linq;

namespace Garviza.Debug {
    [AttributeUsage(AttributeTargets.All)]
    public class DisableDebug: Attribute {
        public DisableDebug() {
        }
    }
}
