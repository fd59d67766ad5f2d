/*
 * Exception with no message or data of its own, only its type.
 */
using System;

namespace ServerLogic.Models
{
    public class HwTypeException : Exception
    {
        public HwTypeException()
        {
        }

    }
}
