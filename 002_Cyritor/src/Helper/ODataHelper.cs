/*
 * Turns issue filter settings and an optional search keyword into a relative OData-style query for
 * the issue endpoint. GetEndpointForIssue gets the filter part from GetFilterQueryForIssue, then
 * fixes the order to newest edit first and appends optional paging. The filter part collects one
 * clause per set criterion, using AnyOf for collection matches and EscapeODataString for the
 * keyword, and joins the clauses with and.
 */
using Cyritor.Helper;
using Cyritor.Shared.Filters;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Cyritor.Helper
{
    public static class ODataHelper
    {
        public static string GetEndpointForIssue(IssueFilterSettingsDto filterDto, string keyword = null, int? top = null, int? skip = null)
        {
            // With no filter criteria and no keyword, qFilter is empty, so the endpoint reads
            // issue?&orderby=editDate desc.
            var qFilter = GetFilterQueryForIssue(filterDto, keyword);
            var endpoint = $"issue?{qFilter}&orderby=editDate desc";

            // Only null skips a paging option; for example top 20 and skip 40 append
            // &top=20&skip=40, and a top of 0 is still sent.
            if (top != null) endpoint += $"&top={top}";
            if (skip != null) endpoint += $"&skip={skip}";
            return endpoint;
        }

        private static string GetFilterQueryForIssue(IssueFilterSettingsDto filterDto, string keyword)
        {
            List<string> qSettings = new List<string>();

            if (filterDto != null)
            {
                // The s format gives a sortable date and time without offset; Z is appended as
                // text and no conversion to UTC happens here.
                if (filterDto.CreationDateAfter != null) qSettings.Add("creationDate ge " + $"{filterDto.CreationDateAfter:s}Z");
                if (filterDto.CreationDateBefore != null) qSettings.Add("creationDate le " + $"{filterDto.CreationDateBefore:s}Z");
                if (filterDto.DueDateAfter != null) qSettings.Add("dueDate ge " + $"{filterDto.DueDateAfter:s}Z");
                if (filterDto.DueDateBefore != null) qSettings.Add("dueDate le " + $"{filterDto.DueDateBefore:s}Z");
                if (filterDto.StartDateAfter != null) qSettings.Add("startingDate ge " + $"{filterDto.StartDateAfter:s}Z");
                if (filterDto.StartDateBefore != null) qSettings.Add("startingDate le " + $"{filterDto.StartDateBefore:s}Z");
                if (filterDto.EditDateAfter != null) qSettings.Add("editDate ge " + $"{filterDto.EditDateAfter:s}Z");
                if (filterDto.EditDateBefore != null) qSettings.Add("editDate le " + $"{filterDto.EditDateBefore:s}Z");
                if (filterDto.StatusIds != null && filterDto.StatusIds.Any())
                {
                    // Each status gets its own parenthesised test and the whole group is wrapped
                    // again, so ids A and B yield ((issueStatus eq 'A') or (issueStatus eq 'B'))
                    // and stay one unit inside the outer and join.
                    var statusFilters = string.Join(" or ", filterDto.StatusIds.Select(s => $"(issueStatus eq '{s}')"));
                    qSettings.Add($"({statusFilters})");
                }
                // Null and empty strings both leave the criterion out.
                if (!string.IsNullOrEmpty(filterDto.PriorityId)) qSettings.Add($"issuePriority eq '{filterDto.PriorityId}'");
                if (!string.IsNullOrEmpty(filterDto.Source)) qSettings.Add($"source eq '{filterDto.Source}'");
                if (!string.IsNullOrEmpty(filterDto.TypeId)) qSettings.Add($"issueType eq '{filterDto.TypeId}'");
                if (filterDto.BuildingMetaDataIds != null && filterDto.BuildingMetaDataIds.Any()) qSettings.Add(AnyOf("buildings", filterDto.BuildingMetaDataIds));
                if (filterDto.FloorMetaDataIds != null && filterDto.FloorMetaDataIds.Any()) qSettings.Add(AnyOf("floors", filterDto.FloorMetaDataIds));
                if (filterDto.DisciplineMetaDataIds != null && filterDto.DisciplineMetaDataIds.Any()) qSettings.Add(AnyOf("disciplines", filterDto.DisciplineMetaDataIds));
                if (!string.IsNullOrEmpty(filterDto.WorkPhaseId)) qSettings.Add($"workPhase eq '{filterDto.WorkPhaseId}'");
                if (filterDto.TagIds != null && filterDto.TagIds.Any()) qSettings.Add(AnyOf("tags", filterDto.TagIds));

                if (filterDto.AssignedCollaboratorIds != null && filterDto.AssignedCollaboratorIds.Any()) qSettings.Add(AnyOf("AssignedCollaboratorIds", filterDto.AssignedCollaboratorIds));

                if (!string.IsNullOrEmpty(filterDto.ReviewerId)) qSettings.Add($"reviewerId eq '{filterDto.ReviewerId}'");
                if (!string.IsNullOrEmpty(filterDto.CreateAuthorId)) qSettings.Add($"createAuthorId eq '{filterDto.CreateAuthorId}'");
                if (!string.IsNullOrEmpty(filterDto.EditAuthorId)) qSettings.Add($"editAuthorId eq '{filterDto.EditAuthorId}'");
                // Ids x and y become id in ('x','y').
                if (filterDto.Ids != null && filterDto.Ids.Any()) qSettings.Add("id in (" + String.Join(",", filterDto.Ids.Select(id => $"'{id}'")) + ")");
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is lowercased to match the tolower calls, its quotes are doubled for
                // the OData literal, and the result is percent-encoded for the URL.
                var escapedKeyword = Uri.EscapeDataString(EscapeODataString(keyword.ToLower()));
                int issueNumber = 0;
                // The raw keyword is parsed, so 42 also matches issue number 42 besides title and
                // description text.
                if (int.TryParse(keyword, out issueNumber))
                {
                    qSettings.Add($"((contains(tolower(title),'{escapedKeyword}')) or (contains(tolower(description), '{escapedKeyword}')) or (issueNumber eq {issueNumber}))");
                }
                else
                {
                    qSettings.Add($"((contains(tolower(title),'{escapedKeyword}')) or (contains(tolower(description), '{escapedKeyword}')))");
                }
            }

            // All clauses must hold; the filter= prefix appears only when at least one clause
            // exists.
            return qSettings.Any() ? $"filter={string.Join(" and ", qSettings)}" : string.Empty;
        }

        // One element of the collection equals one of the ids.
        private static string AnyOf(string collection, IEnumerable<string> ids)
        {
            // The lambda variable reuses the collection name, so tags with ids a and b yield
            // tags/any(tags: tags eq 'a' or tags eq 'b').
            return $"{collection}/any({collection}: {string.Join(" or ", ids.Select(id => $"{collection} eq '{id}'"))})";
        }

        private static string EscapeODataString(string value)
        {
            // Doubling a single quote is how an OData string literal contains one; a null value
            // stays null.
            return value?.Replace("'", "''");
        }
    }
}
