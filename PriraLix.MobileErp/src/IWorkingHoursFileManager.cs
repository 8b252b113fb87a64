/*
 * Declares storage for the working-date flag and recorded work positions. Dates can be passed as
 * strings or DateTime values, and positions as coordinates or Position objects.
 */
using System;
using System.Collections.Generic;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public interface IWorkingHoursFileManager
    {
        void UpdateIsWorkingFile(string date);
        void UpdateIsWorkingFile(DateTime date);
        string GetIsWorkingDateValue();
        List<PriraLix.MobileErp.Models.Position> GetPositions();
        void ResetPositions();
        void AddWorkingPosition(double lat, double lon, string date = null);
        void AddWorkingPosition(Position value);
    }
}
