using System.Collections.Generic;
using BackendService.Contracts.Enums.RunProgramSettings;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;

namespace Models
{
    /// <summary>
    /// A text for SMS and e-mail, shared with the employees and locations listed.
    /// </summary>
    public class MessageTemplate
    {
        public MessageTemplate(MessageTemplateDTO dto, IEnumerable<Employee> employees, IEnumerable<CompanyLocationNode> companyLocations)
        {
            DTO = dto;
            Employees = employees;
            CompanyLocations = companyLocations;
        }

        public MessageTemplateDTO DTO { get; }
        public string Subject => DTO.Subject;
        public string Text => DTO.Text;
        public bool IsDefault => DTO.IsDefault;
        public bool IsPrivate => DTO.IsPrivate;
        public bool IsGlobal => DTO.IsGlobal;
        public IEnumerable<Employee> Employees { get; }
        public IEnumerable<CompanyLocationNode> CompanyLocations { get; }
    }

    /// <summary>
    /// A state an employee can be set to; global ones are shared by the company.
    /// </summary>
    public class StateTemplate
    {
        public StateTemplate(StateTemplateDTO dto)
        {
            DTO = dto;
        }

        public StateTemplateDTO DTO { get; }
        public string Name => DTO.Name;
        public bool IsGlobal => DTO.IsGlobal;
        public int Order => DTO.Order;
    }

    /// <summary>
    /// A program run on calls, for the company, some locations or some employees.
    /// </summary>
    public class RunProgram
    {
        public RunProgram(RunProgramDTO dto, IEnumerable<Employee> employees)
        {
            DTO = dto;
            Employees = employees;
        }

        public RunProgramDTO DTO { get; }
        public ScopeType ScopeType => DTO.ScopeType;
        public IEnumerable<Employee> Employees { get; }
    }
}
