/*
 * Classifies an exception by answering whether it is an SSL one.
 */
using System;

namespace PriraLix.MobileErp {
    public interface IExceptionManager {
        bool IsSSlException(Exception ex);
    }
}
