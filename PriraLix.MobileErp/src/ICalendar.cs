/*
 * Contract for a calendar backend. The string returned by Init is the calid that every other
 * member takes to read, insert, update or delete events or to remove the calendar. The write calls
 * return bool.
 */
using System.Collections.Generic;

namespace PriraLix.MobileErp
{
    public interface ICalendar
    {
        //return calid
        string Init(string account,string title , string color);

        List<Calendar.CalendarEvent> GetEvents(string calid);

        bool EventDelete(string calid, string id);

        bool EventUpdate(string calid, string id, Calendar.CalendarEvent ev);

        bool EventInsert(string calid, Calendar.CalendarEvent ev);

        bool CalendarDelete(string calid);
    }
}
