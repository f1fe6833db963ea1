/*
 * Shorthands for the Global log module, like Log: L for the world and its zones, PointLog for
 * props and random points.
 */
using LogModuleConfigs;

public class L : LogModule<Global> { }

public class PointLog : LogModule<Global> { }
