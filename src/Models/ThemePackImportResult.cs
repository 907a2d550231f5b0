/*
 * Positional record holding the outcome values of one theme pack import.
 */
using System;
using System.Collections.Generic;

namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Record equality compares the two List fields by reference, not by their contents.
/// </summary>
public sealed record ThemePackImportResult(
    Guid ThemeId,
    Guid SiteId,
    string ThemeCode,
    bool CssVerified,
    List<string> CssViolations,
    int AssetsImported,
    int AssetsReused,
    List<string> Warnings);
