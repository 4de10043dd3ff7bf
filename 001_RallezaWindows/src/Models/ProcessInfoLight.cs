/*
 * Pairs a process id with its name, either copied from a Process or set directly.
 */
using System.Diagnostics;

namespace Ralleza.Windows.Models {
  internal class ProcessInfoLight {
    public ProcessInfoLight() {
    }

    public ProcessInfoLight(Process proc) {
      Id = proc.Id;
      Name = proc.ProcessName;
    }

    public int Id { get; set; }
    public string Name { get; set; }
  }
}
