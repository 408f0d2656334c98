/*
 * Abstract serializable base that stores a class-name string for derived types.
 */
using System;

namespace TorleLix.Common {
    [Serializable()]
    public abstract class BaseClass {

        protected readonly string className;

        protected BaseClass(string className) {
            this.className = className;
        }
    }
}
