/*
 * Lists whether a clan is open to anyone or needs an invitation.
 */
using System.Security.Cryptography;
using UnityEngine;

public enum ClanInviteMode {
    Public = 0,
    RequireInvitation = 1,
}
