/*
 * Handlers in ReprentEvent's dispatch tables: one slot per event type, taking the event's
 * numbers (or its number and two strings) and returning 1 when handled, 0 otherwise.
 */
public delegate int OnRepresentEvent(int nParam1, int nParam2, int nParam3, int nParam4, int nParam5);

public delegate int OnRepresentEventStr(int nParam1, string szParam1, string szParam2);
