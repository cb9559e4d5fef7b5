MODULE Tools
  PERS num speed := 100;
ENDMODULE
