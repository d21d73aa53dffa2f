/*
 * Two integer settings, Day and DayForNextResearch, under ConfigRoot's AppRating section.
 */
namespace Eldavo.RalveNix.Core.Models.Config
{
    public class AppRating
    {
        public int Day { get; set; }
        public int DayForNextResearch { get; set; }
    }
}
