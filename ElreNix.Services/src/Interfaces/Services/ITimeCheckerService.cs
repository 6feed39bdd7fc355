/*
 * Contract that supplies the current date and time through GetRealDateTime.
 */
using System;

namespace ElreNix.Interfaces.Services
{
    public interface ITimeCheckerService
    {
        DateTime GetRealDateTime();
    }
}
