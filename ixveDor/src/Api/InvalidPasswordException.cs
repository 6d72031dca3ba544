/*
 * Exception for a rejected login, with a fixed message saying the user name or password is
 * invalid.
 */
using System;
using ShareFile.Api.Client.Exceptions;

namespace ixveDor.Api
{
    public class InvalidPasswordException : ApplicationException
    {
        public InvalidPasswordException() : base("Invalid user name or password.")
        {
        }
    }
}
