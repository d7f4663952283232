public enum PipeType { Up = 1, EndPipe = 6 }
