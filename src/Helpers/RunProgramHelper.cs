/*
 * Selects the run programs that apply to one phone extension and one employee. Location-scoped
 * programs are kept only if a location they are shared with holds a contact phone matching the
 * extension or mobile number. Employee-scoped programs are then removed unless the employee is
 * listed. Programs with any other scope pass through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackendService.Contracts.Enums.RunProgramSettings;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;
using Models;

namespace Helpers
{
    public class RunProgramHelper
    {
        public static List<RunProgram> FilterRunPrograms(ThreadSafeList<RunProgram> runPrograms, string extension, ThreadSafeList<CompanyLocationNode> companyLocationNodes, int employeeID)
        {
            // A null or empty extension returns an empty list without checking any program.
            if (string.IsNullOrEmpty(extension))
                return new List<RunProgram>();

            List<RunProgram> result = new List<RunProgram>();
            foreach (RunProgram runProgram in runPrograms)
            {
                if (IsRunProgramValidForExtension(runProgram, extension, companyLocationNodes)) result.Add(runProgram);
            }

            FilterEmployeeTypeRunProgramsForCurrentUser(result, employeeID);

            return result;
        }

        public static void FilterEmployeeTypeRunProgramsForCurrentUser(List<RunProgram> runPrograms, int employeeID)
            => runPrograms.RemoveAll(r => r.ScopeType == ScopeType.Employee && r.Employees.Select(e => e.ID).Contains(employeeID) == false);

        /// <summary>
        /// Checks that a location-scoped run program is shared with a location
        /// that holds a phone with the given extension or mobile number.
        /// </summary>
        public static bool IsRunProgramValidForExtension(RunProgram runProgram, string extension, ThreadSafeList<CompanyLocationNode> companyLocationNodes)
        {
            if (runProgram.ScopeType != ScopeType.Location)
                return true;

            // Only company location nodes whose ID appears in the program's shared locations are
            // searched.
            var sharedLocations = runProgram.DTO.Locations.Select(x => x.LocationID).ToList();
            var validLocations = companyLocationNodes.Where(x => sharedLocations.Contains(x.ID)).ToList();

            List<IPhoneItem> validPhoneItems = new List<IPhoneItem>();

            foreach (var location in validLocations)
            {
                // Only members implementing IContactNode contribute phones.
                var phones = location.AllMembers.Where(g => g is IContactNode).Cast<IContactNode>().SelectMany(m => m.Phones);
                validPhoneItems.AddRange(phones);
            }

            // The comparison ignores case, and mobile numbers are compared only for phones marked
            // as mobile. For example, "201" matches a phone whose extension is "201", or a mobile
            // phone whose number is "201".
            var validPhoneItem = validPhoneItems.FirstOrDefault(p => p.Extension.Equals(extension, StringComparison.InvariantCultureIgnoreCase) 
                                                     || (p.IsMobile && p.Mobile.Equals(extension, StringComparison.InvariantCultureIgnoreCase)));

            return validPhoneItem != null;
        }
    }
}
