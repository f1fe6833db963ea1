/*
 * How the global map shows a zone: the one the squad is in, one already passed, or one not yet
 * opened.
 */
public enum ZoneMapState
{
    Current,
    Passed,
    Unopened
}
