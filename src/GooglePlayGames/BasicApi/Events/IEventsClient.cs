using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
    /**
     * Interface with the methods needed to interact with game events.
     */
    public interface IEventsClient
    {
        /**
         * Retrieve all events.
         *
         * @param source Where to fetch the data from.
         * @param callback The callback to invoke when the result is available.
         */
        void FetchAllEvents(
            DataSource source, Action<ResponseStatus, List<IEvent>> callback);

        /**
         * Fetch a single event by identifier.
         *
         * @param source The source from which to load data
         * @param eventId The event identifier to load
         * @param callback The callback to invoke when the event data is available.
         */
        void FetchEvent(
            DataSource source,
            string eventId, Action<ResponseStatus, IEvent> callback);


        /**
         * Increment a specific event by a specific number of steps.
         *
         * @param eventId The event identifier to increment.
         * @param stepsToIncrement Steps to increment by.
         */
        void IncrementEvent(
            string eventId, uint stepsToIncrement);
    }
}
