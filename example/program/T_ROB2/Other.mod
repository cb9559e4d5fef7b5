MODULE Other
  PROC work()
    WaitTime 1;
  ENDPROC
ENDMODULE
