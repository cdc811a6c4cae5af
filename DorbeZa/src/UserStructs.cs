/*
 * Flag enums for sign-in results and account ranks, with distinct power-of-two values that can be
 * combined; None and Guest are zero, meaning no flag set.
 */
namespace DorbeZa
{
	using Newtonsoft.Json;
	using System;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;

    [Flags]
    public enum AuthenticationResponse
    {
        None = 0,
        ServerError = 1,
        Success = 2,
        InvalidPass = 4,
        InvalidUser = 8,
        Locked = 0x10,
        Unknown = 0x20,
        Offline = 0x40
    }

    [Flags]
    public enum UserLevel
    {
        Guest = 0,
        Registered = 1,
        Premium = 2,
        Elite = 4,
        Staff = 8,
        Mod = 0x10,
        Dev = 0x20
    }
}
