/*
 * Basis for stall detection: size or progress.
 */
using System;

public enum StallDetectionType
{
    Size,
    Progress
}
